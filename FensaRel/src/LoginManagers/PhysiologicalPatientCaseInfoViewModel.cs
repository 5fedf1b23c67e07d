/*
 * Holds six text fields for a patient case panel. Setting any of them raises a change notification
 * under that property's name, so bound views refresh. SelectScenarioFileViewModel builds a fresh
 * instance for each selected patient case, filled with translated texts. When the case cannot be
 * found, it uses a bare instance that still carries the angle-bracketed defaults.
 */
namespace FensaRel.LoginManagers
{
    public class PhysiologicalPatientCaseInfoViewModel : Base_VM
    {
        public PhysiologicalPatientCaseInfoViewModel()
        {
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                // The string passed must match the property name exactly, or bindings on this
                // property are not refreshed.
                NotifyPropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public string LockInfo
        {
            get { return this.lockInfo; }
            set
            {
                this.lockInfo = value;
                NotifyPropertyChanged("LockInfo");
            }
        }

        public string Intro
        {
            get { return this.intro; }
            set
            {
                this.intro = value;
                NotifyPropertyChanged("Intro");
            }
        }

        public string GeneralLearningObjectives
        {
            get { return this.generalLearningObjectives; }
            set
            {
                this.generalLearningObjectives = value;
                NotifyPropertyChanged("GeneralLearningObjectives");
            }
        }

        public string SpecificLearningObjectives
        {
            get { return this.specificLearningObjectives; }
            set
            {
                this.specificLearningObjectives = value;
                NotifyPropertyChanged("SpecificLearningObjectives");
            }
        }

        /// <summary>
        /// Until a setter runs, each field holds an angle-bracketed marker text, so an instance
        /// created without initializers keeps these markers.
        /// </summary>
        private string title = "<PatientCase>";
        private string description = "<shortDescription>";
        private string lockInfo = "<lockInfo>";
        private string intro = "<Intro>";
        private string generalLearningObjectives = "<general learning obj>";
        private string specificLearningObjectives = "<specific learning obj>";
    }
}
