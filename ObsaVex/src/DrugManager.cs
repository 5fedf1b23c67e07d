using System.Collections.Generic;
using System.Globalization;
using NetCommonLib;
using SapsCommonResources;

namespace ObsaVex
{
    /// <summary>A unit of a drug value; its elements are the parts of the unit text split at '/'.</summary>
    public class Unit
    {
        public string[] elements = new string[0];
    }

    /// <summary>A value with its unit.</summary>
    public class UnitValue
    {
        public double value;
        public Unit unit;

        public UnitValue(double value, Unit unit)
        {
            this.value = value;
            this.unit = unit;
        }
    }

    /// <summary>One concentration of a drug for one administration route, with its dose settings.</summary>
    public class Concentration
    {
        public Drug drug;
        public AdminType route;
        public double value;
        public string dividendUnit;
        public string divisorUnit;
        public Unit rateUnit = new Unit();
        public double defaultDose;
        public double maxDose;
        public double doseIncrement;
        public int doseDecimals;
        public double conversionFactorToISO = double.NaN;

        /// <summary>The divisor of a unit: its last element ("min" of mg/kg/min); empty for a unit without one.</summary>
        public static string divisor(string[] elements)
        {
            return elements != null && elements.Length > 1 ? elements[elements.Length - 1] : "";
        }

        public Drug getDrug() { return drug; }
        public AdminType getRoute() { return route; }
        public Unit getRateUnit() { return rateUnit; }
        public double getValue() { return value; }
        public string getConcentrationUnitDividend() { return dividendUnit; }
        public string getConcentrationUnitDivisor() { return divisorUnit; }
        public double getDefaultDose() { return defaultDose; }
        public double getMaxDose() { return maxDose; }
        public double getDoseIncrement() { return doseIncrement; }
        public int getDoseDecimals() { return doseDecimals; }
        public double getConversionFactorToISO() { return conversionFactorToISO; }

        /// <summary>"10 mg/mL".</summary>
        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture) + " " + dividendUnit + (string.IsNullOrEmpty(divisorUnit) ? "" : "/" + divisorUnit);
        }
    }

    /// <summary>A drug of the library with its concentrations; the first concentration is the default.</summary>
    public class Drug
    {
        public int id;
        public string name = "";
        public List<Concentration> concentrations = new List<Concentration>();

        public string getName() { return name; }
        public string getIdAsString() { return id.ToString(CultureInfo.InvariantCulture); }
        public List<Concentration> getConcentrations() { return concentrations; }
        public Concentration getDefaultConcentration() { return concentrations.Count > 0 ? concentrations[0] : null; }

        /// <summary>The name in the session language.</summary>
        public string getTranslatedName()
        {
            return Translator.gettextTranslate(name, false);
        }
    }

    /// <summary>The drugs of the session's library; a concentration's id is its index in the library's list of concentrations.</summary>
    public class DrugLibrary
    {
        public List<Drug> drugs = new List<Drug>();

        public List<Drug> getDrugs() { return drugs; }

        /// <summary>The text of a route, under the translation key "AdminType_&lt;route&gt;".</summary>
        public string getRouteName(AdminType route)
        {
            return Translator.gettextTranslate("AdminType_" + route, false);
        }

        /// <summary>The concentration with the id, counting the concentrations of all drugs in order; null when there is none.</summary>
        public Concentration getConcentration(int id)
        {
            foreach (Drug drug in drugs)
            {
                if (id < drug.concentrations.Count)
                    return drug.concentrations[id];
                id -= drug.concentrations.Count;
            }
            return null;
        }
    }

    /// <summary>The drug library of the running session.</summary>
    public class DrugManager
    {
        private static readonly DrugManager instance = new DrugManager();

        public static DrugManager get() { return instance; }

        public DrugLibrary AllDrugs { get; } = new DrugLibrary();

        /// <summary>
        /// Parameter initialiser the program registers at start-up. No server parameter of the drug
        /// library is named anywhere in the code, so a new session starts from an empty library.
        /// </summary>
        public void SetupParameters()
        {
            AllDrugs.drugs.Clear();
        }
    }
}
