/*
 * Describes one selectable entry in the scenario picker, together with its lock state. An entry is
 * either a file path whose extension marks it as a scenario or a theme, or a patient case
 * description. Instances are made only through the static factories, because the constructor is
 * private, and Empty sets neither kind. CanBeStarted requires a recognised kind and an unlocked
 * state, and SelectScenarioFileViewModel.OnApply checks it before closing the picker.
 */
using ObsaVex;
using NetRpcLib;
using System;

namespace FensaRel.LoginManagers
{
    public class ScenarioFileItem : Base_VM
    {
        public const string EXT_SCENARIO = ".scx";
        public const string EXT_THEME = ".thx";
        public const string EXT_PHYSIOLOGICAL_PATIENT_CASE = ".patientcase";

        public bool CanBeStarted
        {
            get
            {
                // Example: "Intro.SCX" with NotLocked gives true. The same file with
                // ScenarioLocked gives false, and so does a ".patientcase" path with no
                // description.
                return (IsPhysicalPatientCase || IsScenario || IsTheme) &&
                (
                    LockState == DirectoryEntryLockEnum.NotLocked ||
                    LockState == DirectoryEntryLockEnum.IotNotLocked
                );
            }
        }

        public bool IsPhysicalPatientCase
        {
            get { return PhysicalPatientCase != null; }
        }

        public bool IsScenario
        {
            get { return ScenarioFile?.EndsWith(EXT_SCENARIO, StringComparison.InvariantCultureIgnoreCase) ?? false; }
        }

        public bool IsTheme
        {
            get { return ScenarioFile?.EndsWith(EXT_THEME, StringComparison.InvariantCultureIgnoreCase) ?? false; }
        }

        public PatientDescription PhysicalPatientCase { get; set; }
        public string ScenarioFile { get; set; } // Actually contains a path

        public DirectoryEntryLockEnum LockState { get; set; }

        private ScenarioFileItem() { }

        public static ScenarioFileItem Empty
        {
            get { return new ScenarioFileItem(); }
        }

        public static ScenarioFileItem FromScenarioOrTheme(string path, DirectoryEntryLockEnum lockState)
        {
            return new ScenarioFileItem() { ScenarioFile = path, LockState = lockState };
        }

        public static ScenarioFileItem FromPhysicalPatientCase(PatientDescription description, DirectoryEntryLockEnum lockState)
        {
            return new ScenarioFileItem() { PhysicalPatientCase = description, LockState = lockState };
        }
    }
}
