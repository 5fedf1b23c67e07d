/*
 * Each test builds one pane's view model and calls SetupParameters where the pane uses simulator
 * parameters. It then drives the view model the way its bindings, the server or a button would: by
 * setting a property, by setting or raising a mirrored parameter, or by running a command. Finally
 * it checks what reached shared state or came back to the pane. State outlives the view model
 * instance, as the alarm-volume test shows.
 */
using System.Collections.Generic;
using FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>Panes joined to their view models: what a pane's field or button sets reaches the simulator link.</summary>
    public class PaneViewModelTests
    {
        [Test]
        public void MonitorButtons_AlarmVolumeSetInTheField_GoesToTheMonitorAndComesBack()
        {
            var vm = new MonitorButtonsViewModel();
            vm.SetupParameters();
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // What the alarm volume field's Value binding writes.
            vm.AlarmVolume = 7;

            // A second view model that was never set up also reads 7, so the volume is held
            // outside the instance that set it.
            Assert.That(new MonitorButtonsViewModel().AlarmVolume, Is.EqualTo(7));
            Assert.That(changed, Does.Contain(nameof(MonitorButtonsViewModel.AlarmVolume)));
        }

        [Test]
        public void InstructorDisplay_FirstSpokenLineOfASession_IsHighlighted()
        {
            // The two constructor callbacks are left as no-ops because only the instruction list
            // is checked.
            var vm = new FensaRel.PRIVIVIK.InstructorDisplayViewModel(() => { }, item => { });
            vm.SetupParameters();

            // The variable gets three strings after its name and yields two instructions. The udv
            // event set below names the variable to apply, and that is what makes the pane read
            // it.
            NetClientLib.NetClientManager.sGet().SetUserDefinedVariable("SetDialog", "Push the epinephrine now", "Push the epinephrine now", "Check airway");
            ((NetParamLibCS.ParameterDocValue<string>)NetClientLib.ParameterMaker.sGet().createServerMirrorParameter("CL", "udv", NetParamLibCS.ParameterType.PT_EVENT)).paramValue = "SetDialog";

            Assert.That(vm.Instructions.Count, Is.EqualTo(2));
            Assert.That(vm.Instructions[0].Current, Is.True);
        }

        [Test]
        public void InputDialogPanel_FirstSessionReady_BuildsTheDialogViewModel()
        {
            var vm = new FensaRel.InputDialogPanel.InputDialogPanelViewModel(() => { }, hide => { });
            vm.SetupParameters();

            ((NetParamLibCS.ParameterDocEvent)NetClientLib.ParameterMaker.sGet().createServerMirrorParameter("CL", "Session Ready For Start", NetParamLibCS.ParameterType.Normal)).TriggerEvent(null, null);

            Assert.That(vm.InputDialogViewModel, Is.Not.Null);
        }

        [Test]
        public void BloodTankWindow_5000Pressed_FillsTheTank()
        {
            // The view the blood tank window (WarningManager's "Update volume") holds.
            var vm = new BloodTankConfigurationViewModel();

            // Pressing +5000 writes the start volume to the shared fluids manager and moves the
            // window to its confirm step. EditState holds the enum member's name as a string.
            vm.Add5000ButtonCommand.Execute(null);

            Assert.That(Circulation_FluidsManager.Instance.BloodTankStartVolumeMl, Is.EqualTo(5000));
            Assert.That(vm.EditState, Is.EqualTo(BloodTankConfigurationViewModel.BloodTankConfigStateEnum.CONFIRM_VOLUME.ToString()));
        }

        [Test]
        public void BloodLossAlert_75SecondsLeft_IsNotBelowAMinute()
        {
            var vm = new BloodLossAlertSettingWindowViewModel(null, null);
            vm.BleedingRateMlPerMin = 400;
            // At 400 mL/min, 500 mL lasts 500/400 = 1.25 min, which is 75 s, so the estimate is
            // not below a minute.
            vm.SelectedChoice = 500;

            Assert.That(vm.EstimatedTimeSec, Is.EqualTo(75));
            Assert.That(vm.EstimatedTimeBelowMinute, Is.False);
        }
    }
}
