/*
 * Checks that two dialog view models close themselves through their commands: the trend dialog's
 * apply command, which also sends the change, and the birthing guide's back command.
 */
using System.Diagnostics;
using System.IO;
using FensaRel.Ctg;
using FensaRel.Obstetrics;
using NetParamLibCS;
using NUnit.Framework;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The commands and lists of the dialogs joined to their view models.</summary>
    public class JoinedDialogsTests
    {
        [Test]
        public void FhrChangeApply_SendsTheChangeAsATransitionAndClosesTheDialog()
        {
            var vm = new InstantTrend_VM(AllResponsesEnum.R_Baby_Ctg);
            bool closed = false;
            vm.RequestClose += () => closed = true;
            // What apply sends is caught by a Trace listener, which is removed right after Execute
            // so later output does not land in this writer.
            var sent = new StringWriter();
            var listener = new TextWriterTraceListener(sent);
            Trace.Listeners.Add(listener);
            vm.NewValue = vm.Value + 30;
            vm.ApplyCmd.Execute(null);
            Trace.Listeners.Remove(listener);

            // The 30 is NewValue minus Value as set above; the rest of the expected text must
            // follow it, ending with the linear transition kind written as its integer.
            StringAssert.Contains(" 30 0 0 10 " + (int)TransitionKind.TC_LINEAR, sent.ToString());
            Assert.IsTrue(closed);
        }

        [Test]
        public void BirthingGuideCancel_ClosesTheWindow()
        {
            var vm = new BirthingSetupGuideViewModel(true);
            bool closed = false;
            vm.CloseEvent += () => closed = true;
            vm.BackCommand.Execute(null);
            Assert.IsTrue(closed);
        }
    }
}
