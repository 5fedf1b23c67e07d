/*
 * A change-notifying view model that turns a scenario's info and patient records into translated
 * strings for the learner outline. Assigning ScenarioInfo or ScenarioPatient stores the value and
 * calls UpdateValues. That method rebuilds LearnerBrief from the patient and LearningObjectives
 * from the info, so either assignment refreshes both. Assigning EditInSimDesignerCommand also
 * signals that CanEditInSimDesigner, which is derived from the command, may have changed.
 */
using Zalrevel.ScenarioFileLib;



using System.ComponentModel;





using System.Windows;

using System.Windows.Controls;

using System.Windows.Controls.Primitives;




 

 

namespace FensaRel.LoginManagers.ScenarioInformationControls

{
    public class LearnerOutline_ViewModel : INotifyPropertyChanged

    {

        protected ScenarioInfo _ScenarioInfo = new ScenarioInfo();

        public ScenarioInfo ScenarioInfo

        {

            get

            {

                return this._ScenarioInfo;

            }

            set

            {

                // No PropertyChanged is raised for ScenarioInfo itself; listeners see the change
                // only through the properties that UpdateValues reassigns.
                _ScenarioInfo = value;               

                UpdateValues();

            }

        }

        protected ScenarioPatient _ScenarioPatient = new ScenarioPatient();

        public ScenarioPatient ScenarioPatient

        {

            get

            {

                return this._ScenarioPatient;

            }

            set

            {

                _ScenarioPatient = value;
                UpdateValues();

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

                // Evaluated on each read: false with no command, otherwise the command's
                // CanExecute with a null parameter. In this class it is announced only when a
                // command is assigned, so a later change in CanExecute is not pushed to bindings
                // from here.
                return EditInSimDesignerCommand != null && EditInSimDesignerCommand.CanExecute(null);

            }

        }

        /// <summary>
        /// This initial one-entry array is replaced as a whole by the first UpdateValues.
        /// </summary>
        private TranslatedValidatedString[] _LearningObjectives = new TranslatedValidatedString[] {new TranslatedValidatedString(true, "DONT_TRANSLATE:<LearningObjective>") };

        public TranslatedValidatedString[] LearningObjectives

        {

            get

            {

                return this._LearningObjectives;

            }

            set

            {

                _LearningObjectives = value;

                NotifyPropertyChanged("LearningObjectives");

            }

        }

        private System.Windows.Visibility _LearningObjectivesVisible;

        public System.Windows.Visibility LearningObjectivesVisible

        {

            get

            {

                return this._LearningObjectivesVisible;

            }

            set

            {

                _LearningObjectivesVisible = value;

                NotifyPropertyChanged("LearningObjectivesVisible");

            }

        }
        private TranslatedValidatedString _LearnerBrief = new TranslatedValidatedString(true, "DONT_TRANSLATE:<LearnerBrief>");

        public TranslatedValidatedString LearnerBrief

        {

            get

            {

                return this._LearnerBrief;

            }

            set

            {

                this._LearnerBrief = value;

                NotifyPropertyChanged("LearnerBrief");

            }

        }

        

        protected void UpdateValues()
        {          
            // A missing patient or brief yields an invalid, collapsed entry whose Text is never
            // assigned and so stays null. Otherwise the brief's PrimitiveValue is translated and
            // shown.
            if(ScenarioPatient!= null && ScenarioPatient.LearnerBrief != null){
                LearnerBrief = new TranslatedValidatedString(true, ScenarioPatient.LearnerBrief.PrimitiveValue);
            }
            else
            {
                LearnerBrief = new TranslatedValidatedString(false);
            }
            if(ScenarioInfo!=null && ScenarioInfo.LearningObjectives !=null && ScenarioInfo.LearningObjectives.LearningObjectiveCol.Count >0)
            {                    
                // One slot per collection entry, and i advances past nulls too, so a null
                // objective leaves a null slot in its position. For example, three objectives with
                // the middle one null give [translated, null, translated].
                TranslatedValidatedString[]learningObjectives=new TranslatedValidatedString[ScenarioInfo.LearningObjectives.LearningObjectiveCol.Count];
                int i=0;
                foreach(var learningObjective in ScenarioInfo.LearningObjectives.LearningObjectiveCol)
                {
                    if(learningObjective != null)
                    {
                        learningObjectives[i]= new TranslatedValidatedString(true, learningObjective.PrimitiveValue);
                    }
                    i++;
                }                
                LearningObjectives = learningObjectives;
            }
            else
            { 
                // No info, no objectives object or an empty collection all give an empty array,
                // which also removes the initial entry.
                LearningObjectives= new TranslatedValidatedString[0];
            }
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
