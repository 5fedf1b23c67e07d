/*
 * Displays a manikin's lung resistance per side and its compliance as rows of highlighted shapes,
 * and lists active airway symptoms as two translated text runs. Callers push simulator values
 * through ResistanceComplianceChange, AirwayIssueChange and ObstructionResistanceChange, which
 * convert them with AirwayService and store them through the public properties. Each property
 * setter redraws only when its value actually changes: resistance and compliance setters call
 * updateGraphic, symptom and level setters call updateTexts. UpdateGUIFromCapabilities fills the
 * static choice lists for a given manikin and hides the level shapes that manikin lacks.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Zalrevel.ManikinCapabilitiesHelper;
using SapsCommonResources;
using SimulatorService;
using CapabilityEnums = Zalrevel.ManikinCapabilitiesLib.Enumerations;
using ScenarioEnums = Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel
{
    /// <summary>
    /// Shows lung resistance and compliance levels and the active airway symptoms.
    /// </summary>
    public partial class AirwayResistanceCompliance
    {
        /// <summary>
        /// The field holding this type starts as None, because its default value is zero.
        /// AirwayIssueChange sets it from either lung, with Tension taking precedence over Simple.
        /// </summary>
        public enum PneumothoraxType
        {
            None = 0,
            Simple = 1,
            Tension = 2
        }

        /// <summary>
        /// These lists are static, so calling UpdateGUIFromCapabilities on any instance refills
        /// them for every instance. Each list is sorted in ascending order and may be empty.
        /// </summary>
        public static List<int> complianceRange = new List<int>();
        public static List<int> resistanceRange = new List<int>();

        /// <summary>
        /// A single effect instance is attached to every highlighted shape at once; highlight only
        /// assigns or clears this reference.
        /// </summary>
        private OuterGlowBitmapEffect glowEffect;
        private SolidColorBrush colorGrey;
        /// <summary>
        /// color1 to color4 mark level indices 1 to 4 respectively, and the same brushes are used
        /// for both the resistance rows and the compliance row.
        /// </summary>
        private SolidColorBrush color1;
        private SolidColorBrush color2;
        private SolidColorBrush color3;
        private SolidColorBrush color4;

        private bool bronchospasm;
        private PneumothoraxType pneumothorax;
        private bool laryngospasm;
        private bool pharyngeal;
        private bool tongueEdema;
        private bool decreasedCervicalMotion;
        private bool trismus;

        /// <summary>
        /// Starting state for the first draw: both resistance rows show their level-1 shape, and
        /// compliance at 4 lights ComplianceNeg3.
        /// </summary>
        private int resLeft = 1;
        private int resRight = 1;
        private int compl = 4;
        private int obstructionLevel = 1;
        private int resistanceLevel = 1;
        /// <summary>
        /// These two flags only record the last value set; the constructor does not apply them, so
        /// both grids keep their markup visibility until a setter runs.
        /// </summary>
        private bool show4PosResistance = true;
        private bool showCompliance = true;

        public AirwayResistanceCompliance()
        {
            // This has to run first, because it loads the markup that assigns every named shape
            // and text run used below; without it updateGraphic would dereference null fields.
            InitializeComponent();

            glowEffect = new OuterGlowBitmapEffect();
            glowEffect.GlowSize = 1.88976;
            glowEffect.GlowColor = Color.FromArgb(255, 255, 255, 0);
            glowEffect.Noise = 0.0999985;

            colorGrey = new SolidColorBrush(Color.FromArgb(255, 44, 43, 43));
            color1 = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
            color2 = new SolidColorBrush(Color.FromArgb(255, 250, 186, 101));
            color3 = new SolidColorBrush(Color.FromArgb(255, 252, 126, 5));
            color4 = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));

            // Both updates run once here, since the property setters skip redrawing when a value
            // is assigned that equals the initial field value.
            updateGraphic();
            updateTexts();
        }

        public int ResistanceLeft
        {
            get { return resLeft; }
            set
            {
                // The comparison is made before the field is overwritten so that redrawing happens
                // only on a real change; the same pattern is used by every value setter down to
                // Trismus.
                bool changed = resLeft != value;
                resLeft = value;
                if (changed)
                    updateGraphic();
            }
        }

        public int ResistanceRight
        {
            get { return resRight; }
            set
            {
                bool changed = resRight != value;
                resRight = value;
                if (changed)
                    updateGraphic();
            }
        }

        public int Compliance
        {
            get { return compl; }
            set
            {
                bool changed = compl != value;
                compl = value;
                if (changed)
                    updateGraphic();
            }
        }

        public int ObstructionLevel
        {
            get { return obstructionLevel; }
            set
            {
                bool changed = obstructionLevel != value;
                obstructionLevel = value;
                if (changed)
                    updateTexts();
            }
        }

        public int ResistanceLevel
        {
            get { return resistanceLevel; }
            set
            {
                bool changed = resistanceLevel != value;
                resistanceLevel = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool Bronchospasm
        {
            get { return bronchospasm; }
            set
            {
                bool changed = bronchospasm != value;
                bronchospasm = value;
                if (changed)
                    updateTexts();
            }
        }

        public PneumothoraxType Pneumothorax
        {
            get { return pneumothorax; }
            set
            {
                bool changed = pneumothorax != value;
                pneumothorax = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool Laryngospasm
        {
            get { return laryngospasm; }
            set
            {
                bool changed = laryngospasm != value;
                laryngospasm = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool Pharyngeal
        {
            get { return pharyngeal; }
            set
            {
                bool changed = pharyngeal != value;
                pharyngeal = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool TongueEdema
        {
            get { return tongueEdema; }
            set
            {
                bool changed = tongueEdema != value;
                tongueEdema = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool DecreasedCervicalMotion
        {
            get { return decreasedCervicalMotion; }
            set
            {
                bool changed = decreasedCervicalMotion != value;
                decreasedCervicalMotion = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool Trismus
        {
            get { return trismus; }
            set
            {
                bool changed = trismus != value;
                trismus = value;
                if (changed)
                    updateTexts();
            }
        }

        public bool Show4PosResistance
        {
            get { return show4PosResistance; }
            set
            {
                // Unlike the value setters, these two re-apply visibility even when the value is
                // unchanged.
                show4PosResistance = value;
                set4PosResistanceVisible(show4PosResistance);
            }
        }

        public bool ShowCompliance
        {
            get { return showCompliance; }
            set
            {
                showCompliance = value;
                setComplianceVisible(showCompliance);
            }
        }

        public bool OverlayVisible
        {
            // Write-only; false makes the overlay Hidden, so it keeps its layout space.
            set { Overlay.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public void ResistanceComplianceChange(int compliance, int resistanceLeft, int resistanceRight)
        {
            // Up to three redraws can follow one call, one for each property whose converted index
            // differs from its stored value.
            AirwayService airway = SimulatorServiceFactory.Instance.GetService<AirwayService>();
            ResistanceLeft = airway.resistanceValueToIndexConverter(resistanceLeft);
            ResistanceRight = airway.resistanceValueToIndexConverter(resistanceRight);
            Compliance = airway.complianceValueToIndexConverter(compliance);
        }

        public void AirwayIssueChange(AirwayIssueArgs args)
        {
            string tension = ScenarioEnums.PneumothoraxEnumToString(ScenarioEnums.PneumothoraxEnum.Tension);
            string simple = ScenarioEnums.PneumothoraxEnumToString(ScenarioEnums.PneumothoraxEnum.Simple);

            // Strings are compared with the scenario library's text for each type, so either lung
            // being tension gives Tension even if the other is simple.
            if (args.pneumoLeft == tension || args.pneumoRight == tension)
                Pneumothorax = PneumothoraxType.Tension;
            else if (args.pneumoLeft == simple || args.pneumoRight == simple)
                Pneumothorax = PneumothoraxType.Simple;
            else
                Pneumothorax = PneumothoraxType.None;

            // Laryngospasm and tongue edema arrive as numbers, and any value above zero counts as
            // present; the other three arrive as booleans.
            Laryngospasm = args.laryngospasm > 0;
            Pharyngeal = args.pharyngeal;
            TongueEdema = args.tongueEdema > 0;
            DecreasedCervicalMotion = args.cervical;
            Trismus = args.trismus;
        }

        public void ObstructionResistanceChange(double upperObstructionParamValue, double resistanceParamValue)
        {
            AirwayService airway = SimulatorServiceFactory.Instance.GetService<AirwayService>();
            ObstructionLevel = airway.obstructionConverter(upperObstructionParamValue);
            // The parameter is scaled by 100 and truncated before conversion, for example 0.257
            // becomes 25.7 and then 25.
            ResistanceLevel = airway.resistanceValueToIndexConverter((int)(resistanceParamValue * 100d));
            // Bronchospasm depends on the unscaled value, so 0.005 still sets it even though the
            // scaled value truncates to 0.
            Bronchospasm = resistanceParamValue > 0d;
        }

        private void highlight(Shape shape, bool active, Brush activeColor)
        {
            // An inactive shape is always reset to grey with no effect, so a previously lit level
            // is cleared whenever the index moves away.
            shape.Fill = active ? activeColor : colorGrey;
            shape.BitmapEffect = active ? glowEffect : null;
        }

        public void updateGraphic()
        {
            // Resistance index 1 to 4 lights Zero, Plus1, Plus2 and Plus3 in turn. At most one
            // shape per side is lit, and an index outside 1 to 4 leaves the whole row grey.
            highlight(ResistanceRZero, ResistanceRight == 1, color1);
            highlight(ResistanceRPlus1, ResistanceRight == 2, color2);
            highlight(ResistanceRPlus2, ResistanceRight == 3, color3);
            highlight(ResistanceRPlus3, ResistanceRight == 4, color4);
            // The single On shape in the two-state layout is lit only at index 4, matching Plus3;
            // its tooltip follows the same rule.
            highlight(ResistanceROn, ResistanceRight == 4, color4);
            ResistanceROn.ToolTip = ResistanceRight == 4
                ? Translator.gettextTranslate("Right lung resistance ON", false)
                : Translator.gettextTranslate("Right lung resistance OFF", false);

            highlight(ResistanceLZero, ResistanceLeft == 1, color1);
            highlight(ResistanceLPlus1, ResistanceLeft == 2, color2);
            highlight(ResistanceLPlus2, ResistanceLeft == 3, color3);
            highlight(ResistanceLPlus3, ResistanceLeft == 4, color4);
            highlight(ResistanceLOn, ResistanceLeft == 4, color4);
            ResistanceLOn.ToolTip = ResistanceLeft == 4
                ? Translator.gettextTranslate("Left lung resistance ON", false)
                : Translator.gettextTranslate("Left lung resistance OFF", false);

            // Compliance runs the other way: index 4 lights ComplianceNeg3 and index 1 lights
            // ComplianceZero.
            highlight(ComplianceNeg3, Compliance == 4, color4);
            highlight(ComplianceNeg2, Compliance == 3, color3);
            highlight(ComplianceNeg1, Compliance == 2, color2);
            highlight(ComplianceZero, Compliance == 1, color1);
        }

        private static string levelText(int level)
        {
            // Only 2 and 3 have their own words, so 4 and any other value fall through to Maximal;
            // callers here pass only levels above 1.
            if (level == 2)
                return Translator.gettextTranslate("Moderate", false);
            if (level == 3)
                return Translator.gettextTranslate("High", false);
            return Translator.gettextTranslate("Maximal", false);
        }

        private void updateTexts()
        {
            List<string> symptoms = new List<string>();

            SymptomTextFirst.Text = "";
            // Level 1 or lower adds no line. The obstruction line is written first so that the
            // resistance line can be appended after it.
            if (ObstructionLevel > 1)
            {
                SymptomTextFirst.Text = Translator.gettextTranslate("Upper airway obstruction", false) + ": ";
                SymptomTextFirst.Text += levelText(ObstructionLevel);
            }
            // The resistance line is always prefixed with a line break, so when only resistance is
            // above 1 the text begins with that break.
            if (ResistanceLevel > 1)
            {
                SymptomTextFirst.Text += "\n" + Translator.gettextTranslate("Lower airway resistance", false) + ": ";
                SymptomTextFirst.Text += levelText(ResistanceLevel);
            }

            SymptomTextLast.Text = "";
            // Symptoms are collected in a fixed order: bronchospasm, pneumothorax, laryngospasm,
            // pharyngeal obstruction, tongue edema, cervical motion, trismus.
            if (Bronchospasm)
                symptoms.Add(Translator.gettextTranslate("bronchospasm", false));
            if (Pneumothorax == PneumothoraxType.Simple)
                symptoms.Add(Translator.gettextTranslate("simple pneumothorax", false));
            else if (Pneumothorax == PneumothoraxType.Tension)
                symptoms.Add(Translator.gettextTranslate("tension pneumothorax", false));
            if (Laryngospasm)
                symptoms.Add(Translator.gettextTranslate("laryngospasm", false));
            if (Pharyngeal)
                symptoms.Add(Translator.gettextTranslate("pharyngeal obstruction", false));
            if (TongueEdema)
                symptoms.Add(Translator.gettextTranslate("tongue edema", false));
            if (DecreasedCervicalMotion)
                symptoms.Add(Translator.gettextTranslate("decreased cervical motion", false));
            if (Trismus)
                symptoms.Add(Translator.gettextTranslate("trismus", false));

            // The entries are joined as a sentence. For symptoms a, b and c the result is "A, b
            // and c", with "and" also translated. One symptom gives just "A", two give "A and b",
            // and none leave the run empty.
            for (int i = 0; i < symptoms.Count; i++)
            {
                // The first-item branch is tested first, so a lone symptom is capitalised rather
                // than prefixed with "and".
                if (i == 0)
                    SymptomTextLast.Text += char.ToUpper(symptoms[i][0]).ToString() + symptoms[i].Substring(1);
                else if (i == symptoms.Count - 1)
                    SymptomTextLast.Text += " " + Translator.gettextTranslate("and", false) + " " + symptoms[i];
                else
                    SymptomTextLast.Text += ", " + symptoms[i];
            }
        }

        private void setComplianceVisible(bool visible)
        {
            // Hidden rather than Collapsed keeps both grids' layout space, so the rest of the
            // panel does not shift.
            ComplianceTextGrid.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            ComplianceGrid.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        private void set4PosResistanceVisible(bool visible)
        {
            GridResistance.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            // The two resistance layouts are mutually exclusive: the four-level grid when true,
            // the on/off grid when false.
            Grid_No4Pos.Visibility = visible ? Visibility.Hidden : Visibility.Visible;
        }

        private static void fillRange(List<int> range, List<string> choices)
        {
            range.Clear();
            // A null list of choices leaves the range empty. Every choice must parse as an
            // integer, or int.Parse throws and the range is left partly filled.
            if (choices != null)
            {
                foreach (string choice in choices)
                    range.Add(int.Parse(choice));
            }
            range.Sort();
        }

        public void UpdateGUIFromCapabilities(CapabilityEnums.ManikinNameEnum manikin)
        {
            // Only the number of choices is used below; the sorted values remain in the public
            // lists for other readers.
            fillRange(complianceRange, ManikinCapabilitiesModel.@get().GetChoices(ScenarioEnums.AllResponsesEnum.Compliance, manikin, null));
            fillRange(resistanceRange, ManikinCapabilitiesModel.@get().GetChoices(ScenarioEnums.AllResponsesEnum.Resistance, manikin, null));

            // Plus1 is never hidden here, so the minimum display is two levels. A count other than
            // 2, 3 or 4 leaves every shape's visibility as it was.
            switch (resistanceRange.Count)
            {
                case 2:
                    ResistanceRPlus2.Visibility = Visibility.Hidden;
                    ResistanceRPlus3.Visibility = Visibility.Hidden;
                    Right3.Visibility = Visibility.Hidden;
                    ResistanceLPlus2.Visibility = Visibility.Hidden;
                    ResistanceLPlus3.Visibility = Visibility.Hidden;
                    Left3.Visibility = Visibility.Hidden;
                    break;
                case 3:
                    ResistanceRPlus2.Visibility = Visibility.Visible;
                    ResistanceRPlus3.Visibility = Visibility.Hidden;
                    Right3.Visibility = Visibility.Hidden;
                    ResistanceLPlus2.Visibility = Visibility.Visible;
                    ResistanceLPlus3.Visibility = Visibility.Hidden;
                    Left3.Visibility = Visibility.Hidden;
                    break;
                case 4:
                    ResistanceRPlus2.Visibility = Visibility.Visible;
                    ResistanceRPlus3.Visibility = Visibility.Visible;
                    Right3.Visibility = Visibility.Visible;
                    ResistanceLPlus2.Visibility = Visibility.Visible;
                    ResistanceLPlus3.Visibility = Visibility.Visible;
                    Left3.Visibility = Visibility.Visible;
                    break;
            }

            switch (complianceRange.Count)
            {
                case 2:
                    ComplianceNeg2.Visibility = Visibility.Hidden;
                    ComplianceNeg3.Visibility = Visibility.Hidden;
                    compNeg3Text.Visibility = Visibility.Hidden;
                    break;
                // With three compliance levels the shown shapes are Zero, Neg1 and Neg3, skipping
                // Neg2, so compliance index 3 lights a hidden shape.
                case 3:
                    ComplianceNeg2.Visibility = Visibility.Hidden;
                    ComplianceNeg3.Visibility = Visibility.Visible;
                    compNeg3Text.Visibility = Visibility.Visible;
                    break;
                case 4:
                    ComplianceNeg2.Visibility = Visibility.Visible;
                    ComplianceNeg3.Visibility = Visibility.Visible;
                    compNeg3Text.Visibility = Visibility.Visible;
                    break;
            }
        }
    }
}
