using System.Linq;
using FensaRel.EventViews;
using NetClientLib;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The value events' dialogs: a choice picked in the list and applied is reported to the simulator.</summary>
    public class ValueEventViewsTests
    {
        [Test]
        public void AnEnumEvent_ChoicePickedAndApplied_IsReportedWithThatChoice()
        {
            // Built by its own view model, as the factory also names the drug view model, which Mono cannot load.
            var item = new Zalrevel.ScenarioFileLib.AnyViewItemType();
            item.FromXml("<ViewItem><EnumEvent Id=\"Zalrevel.Event.Pupils\" Key=\"5\"><EnumValue>Normal</EnumValue><EnumValue>Dilated</EnumValue></EnumEvent></ViewItem>");
            var vm = new ValueEvent_Enum_VM(item.EnumEvent);
            Assert.That(vm.ApplyCommand.CanExecute(null), Is.False);

            // What the view's choice list and OK button do.
            vm.Values[1].IsSelected = true;
            Assert.That(vm.ApplyCommand.CanExecute(null), Is.True);
            vm.ApplyCommand.Execute(null);
            Assert.That(vm.Result, Is.True);

            vm.RegisterEvent();
            Assert.That(NetClientManager.sGet().SessionLog.Last(), Is.EqualTo("Zalrevel.Event.Pupils=Dilated"));
        }
    }
}
