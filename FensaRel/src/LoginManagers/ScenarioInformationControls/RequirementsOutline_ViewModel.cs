/*
 * A change-notifying view model that turns a ScenarioInfo into translated lists for the
 * requirements view: needed equipment, usable manikins, used roles and reporter roles, plus
 * visibility values for the role sections. Assigning ScenarioInfo stores it and calls
 * UpdateValues. That method builds each list from scratch and assigns it through its setter so
 * each list raises PropertyChanged, then announces ShowManikins, which is computed from the
 * scenario type on each read. Each list starts with one entry that the first non-null assignment
 * replaces.
 */
using System.Collections.Generic;

using System.ComponentModel;





using System.Windows;

using System.Windows.Controls;

using System.Windows.Controls.Primitives;

using System.Windows.Documents;



using Zalrevel.ScenarioFileLib;

using FensaRel.LoginManagers;

using FensaRel.ManikinUtils;

 

namespace FensaRel.LoginManagers.ScenarioInformationControls

{
    public class RequirementsOutline_ViewModel : INotifyPropertyChanged

    {

        protected ScenarioInfo _scenarioInfo = new ScenarioInfo();

        public ScenarioInfo ScenarioInfo

        {

            get

            {

                return this._scenarioInfo;

            }

            set

            {

                // Assigning null makes UpdateValues return at once, so the lists keep whatever
                // they last held.
                _scenarioInfo = value;
                UpdateValues();

            }

        }

        private List<TranslatedValidatedString> _RequiredEqupiment= new List<TranslatedValidatedString> { new TranslatedValidatedString(true, "DONT_TRANSLATE:<Equipment>") };

        public List<TranslatedValidatedString> RequiredEquipment

        {

            get

            {

                return this._RequiredEqupiment;

            }

            set

            {

                _RequiredEqupiment= value;

                NotifyPropertyChanged("RequiredEquipment");

            }

        }

        private System.Windows.Input.ICommand _EditInSimDesignerCommand;

 

        public System.Windows.Input.ICommand EditInSimDesignerCommand

        {

            get

            {

                return _EditInSimDesignerCommand;

            }

            set

            {

                _EditInSimDesignerCommand = value;

                NotifyPropertyChanged("EditInSimDesignerCommand");
                NotifyPropertyChanged("CanEditInSimDesigner");

            }

        }

        public bool CanEditInSimDesigner
        {

            get

            {

                // Recomputed on each read from the current command; bindings are told to re-read
                // it only when a new command is assigned.
                return EditInSimDesignerCommand != null && EditInSimDesignerCommand.CanExecute(null);

            }

        }
        private List<TranslatedValidatedString> _AvailableManikins = new List<TranslatedValidatedString> { new TranslatedValidatedString(true, "DONT_TRANSLATE:<Manikin>") };

        public List<TranslatedValidatedString> AvailableManikins
        {
            get

            {

                return this._AvailableManikins;

            }

            set

            {
                 _AvailableManikins = value;

                NotifyPropertyChanged("AvailableManikins");

            }
        }
        private List<TranslatedValidatedString> _UsedRoles = new List<TranslatedValidatedString> { new TranslatedValidatedString(true, "DONT_TRANSLATE:<Manikin>") };

        public List<TranslatedValidatedString> UsedRoles
        {
            get

            {

                return this._UsedRoles;

            }

            set
            {
                _UsedRoles = value;

                NotifyPropertyChanged("UsedRoles");

            }
        }

        /// <summary>
        /// Stays Collapsed until UpdateValues finds at least one used role.
        /// </summary>
        public System.Windows.Visibility _RolesAvailable = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility RolesAvailable

        {
            get

            {

                return this._RolesAvailable;

            }

            set

            {
                _RolesAvailable = value;

                NotifyPropertyChanged("RolesAvailable");

            }
        }

        private List<TranslatedValidatedString> _AvailableReporterRoles = new List<TranslatedValidatedString> { new TranslatedValidatedString(true, "DONT_TRANSLATE:<Manikin>") };

        public List<TranslatedValidatedString> AvailableReporterRoles
        {
            get

            {

                return this._AvailableReporterRoles;

            }

            set
            {
                _AvailableReporterRoles = value;

                NotifyPropertyChanged("AvailableReporterRoles");

            }
        }

        public System.Windows.Visibility _ShowReporterRoles = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility ShowReporterRoles

        {
            get

            {

                return this._ShowReporterRoles;

            }

            set
            {
                _ShowReporterRoles = value;

                NotifyPropertyChanged("ShowReporterRoles");

            }
        }
        public System.Windows.Visibility ShowManikins
        {
            get
            {
                // Visible when the scenario type is exactly "SimulatorBasedTraining" or the empty
                // string. Any other value, including null, collapses the manikin section. The
                // string comparison is ordinal and case-sensitive.
                if (ScenarioInfo.ScenarioType != "SimulatorBasedTraining" && ScenarioInfo.ScenarioType != "")
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Each section is built in a local list and assigned once, so listeners get one change per
        /// list rather than one per item.
        /// </summary>
        public void UpdateValues()
        {
            if (ScenarioInfo == null)
            {
                return;
            }
            var values = new List<TranslatedValidatedString>();
            // Zalrevel equipment entries become lookup keys prefixed with "Equipment_", so an
            // entry X is translated from Equipment_X. Checklist entries are translated from their
            // PrimitiveValue as given. Both go into one list, Zalrevel items first.
            if (ScenarioInfo.ZalrevelEquipment != null)
            {
                foreach (var required in ScenarioInfo.ZalrevelEquipment.ZalrevelEquipmentNeededCol)
                {
                    values.Add(new TranslatedValidatedString(true, "Equipment_" + required));
                }
            }
            if (ScenarioInfo.EquipmentCheckList != null)
            {
                foreach (var required in ScenarioInfo.EquipmentCheckList.EquipmentNeededCol)
                {
                    values.Add(new TranslatedValidatedString(true, required.PrimitiveValue));
                }
            }

            RequiredEquipment = values;

            List<TranslatedValidatedString>manikins=new List<TranslatedValidatedString>();
            // The targeted manikin comes first, then the allowed manikins in order, and names that
            // ManikinManager.IsSupportedManikin rejects are dropped. A name that is both targeted
            // and allowed appears twice. Each kept name X is looked up as ManikinNameEnum_X.
            if(ManikinManager.IsSupportedManikin(ScenarioInfo.TargetedManikin))    
            {
                manikins.Add(new TranslatedValidatedString(true, "ManikinNameEnum_" + ScenarioInfo.TargetedManikin ));
            }
            if (ScenarioInfo.AllowedManikins != null)
            {
                foreach (var allowedManikin in ScenarioInfo.AllowedManikins.NameCol)
                {
                    if (ManikinManager.IsSupportedManikin(allowedManikin))
                    {
                        manikins.Add(new TranslatedValidatedString(true, "ManikinNameEnum_" + allowedManikin));
                    }
                }
            }
            AvailableManikins = manikins;

            List<TranslatedValidatedString> Roles = new List<TranslatedValidatedString> { };
            if (ScenarioInfo.UsedRoles != null)
            {
                foreach (var role in ScenarioInfo.UsedRoles.RoleCol)
                {
                    Roles.Add(new TranslatedValidatedString(true, role.PrimitiveValue));
                }
            }
            UsedRoles = Roles;
            // Reads back the list just assigned: zero roles collapse the section, and one or more
            // show it.
            RolesAvailable = UsedRoles.Count>0? System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;

            List<TranslatedValidatedString> ReporterRoles = new List<TranslatedValidatedString> { };
            if (ScenarioInfo.ReporterRoles != null)
            {
                foreach (var reporterRole in ScenarioInfo.ReporterRoles.ReporterRoleCol)
                {
                    // Each reporter role is shown by its Name's PrimitiveValue.
                    ReporterRoles.Add(new TranslatedValidatedString(true, reporterRole.Name.PrimitiveValue));
                }
            }
            AvailableReporterRoles = ReporterRoles;
            ShowReporterRoles = ReporterRoles.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // ShowManikins has no setter, so its change is signalled here after every list has
            // been rebuilt.
            NotifyPropertyChanged("ShowManikins");

        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)

        {

            if (PropertyChanged != null)

            {

                PropertyChanged(this, new PropertyChangedEventArgs(info));

            }

        }



    }

}
