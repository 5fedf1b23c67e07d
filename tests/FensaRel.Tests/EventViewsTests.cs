using System.Linq;
using FensaRel.EventViews;
using NetClientLib;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The events panel: the events view the simulator sends, parsed into categories, and events reported back.</summary>
    public class EventViewsTests
    {
        const string View =
            "<EventView><DisplayName>Phase 1</DisplayName><Categories>" +
            "<Category Key=\"3\"><DisplayName>Airway</DisplayName>" +
            "<ViewItems><DisplayName>Devices</DisplayName>" +
            "<ViewItem><Event Id=\"Zalrevel.Event.Suction\" Key=\"1\"/></ViewItem>" +
            "<ViewItem><BoolEvent Id=\"Zalrevel.Event.Oxygen\" Key=\"2\" AutoSetTo=\"true\"/></ViewItem></ViewItems>" +
            "<ViewItems/></Category>" +
            "<Category Key=\"0\"><DisplayName>Fluids</DisplayName><ViewItems>" +
            "<ViewItem><IntEvent Id=\"Zalrevel.Event.Fluids\" Key=\"4\" Unit=\"mL\" MinValue=\"0\" MaxValue=\"1000\"/></ViewItem>" +
            "</ViewItems></Category></Categories></EventView>";

        // The value events' drug view model names a WPF image type, which Mono cannot load, so here the events
        // are built by their own view models instead of the factory that knows all kinds.
        static ValueEvent_Bool_VM BoolEvent(string xml)
        {
            var item = new Zalrevel.ScenarioFileLib.AnyViewItemType();
            item.FromXml(xml);
            return new ValueEvent_Bool_VM(item.BoolEvent);
        }

        [Test]
        public void ParsingAView_GivesItsCategoriesAndSubCategories_AndSelectsKeyZero()
        {
            var categories = new Categories_VM();
            categories.Parse(null, View);

            Assert.That(categories.Categories.Select(c => c.DisplayName), Is.EqualTo(new[] { "Airway", "Fluids" }));
            // An empty ViewItems gives no sub-category.
            Assert.That(categories.Categories[0].SubCategories.Select(s => s.DisplayName), Is.EqualTo(new[] { "Devices" }));
            Assert.That(categories.SelectedCategory, Is.SameAs(categories.Categories[1]));
        }

        [Test]
        public void SubCategoriesEmptyingAfterARemovedOne_LeaveTheirSlots_AndEmptyTheCategory()
        {
            var categories = new Categories_VM();
            categories.Parse(null, View.Replace("<ViewItems/>",
                "<ViewItems><DisplayName>Drugs</DisplayName><ViewItem><Event Id=\"Zalrevel.Event.Drug\" Key=\"5\"/></ViewItem></ViewItems>"));
            var category = categories.Categories[0];
            var related = category.SubCategories[1];

            category.RemoveSubCategory(category.SubCategories[0]);
            // A sub-category whose events are all gone (none were made here) reports itself empty once the view time moves.
            related.EventsViewTimeChanged(1);

            Assert.That(category.SubCategories, Is.EqualTo(new SubCategory_VM[] { null, null }));
            Assert.That(category.Empty, Is.True);
        }

        [Test]
        public void TriggeringAnEvent_ReportsItToTheSimulator_WithItsValue()
        {
            var vm = new EventsView_VM();
            vm.Categories.Parse(null, View);
            var events = vm.Categories.Categories[0].SubCategories[0].Events;
            events.Add(BoolEvent("<ViewItem><BoolEvent Id=\"Zalrevel.Event.Oxygen\" Key=\"2\" AutoSetTo=\"true\"/></ViewItem>"));
            var log = NetClientManager.sGet().SessionLog;

            Assert.That(vm.TriggerEvent("Zalrevel.Event.Oxygen"), Is.True);
            Assert.That(log.Last(), Is.EqualTo("Zalrevel.Event.Oxygen=true"));
            Assert.That(vm.TriggerEvent("Zalrevel.Event.NotInView"), Is.False);
        }
    }
}
