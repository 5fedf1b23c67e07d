/*
 * Checks how the SpO2 probe setup view model reads a stored choice text, which list entry that
 * text selects, and what text OK reports through the setup event.
 */
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The SpO2 monitor/probe choice: "probe,id[,title]" in, the chosen probe out.</summary>
    public class SpO2ProbeTests
    {
        [Test]
        public void StoredChoice_SelectsItsEntryAndOkReportsProbeIdAndTitle()
        {
            var model = new SpO2MonitorProbeSetupWizardViewModel();
            string reported = null;
            model.onSpO2MonitorProbeSetup += data => reported = data;

            // The id 13 in this text selects the entry at index 1. OK then reports the same id and
            // title, with 6 in place of the leading 3.
            model.SpO2MonitorProbeSetupIndex("3,13,Beurer PO 45");
            model.OK();

            Assert.That(model.SelectedIndex, Is.EqualTo(1));
            Assert.That(reported, Is.EqualTo("6,13,Beurer PO 45"));
        }

        [Test]
        public void StoredChoice_PlainIdAndUnknownIdAndBadText()
        {
            var model = new SpO2MonitorProbeSetupWizardViewModel();

            model.SpO2MonitorProbeSetupIndex("1");
            // An id of 1 selects index 2, so the id is matched against the entries and not used as
            // an index.
            Assert.That(model.SelectedIndex, Is.EqualTo(2), "Ids are looked up, not used as positions");
            model.SpO2MonitorProbeSetupIndex("99");
            Assert.That(model.SelectedIndex, Is.EqualTo(2), "an unknown id keeps the selection");
            model.SpO2MonitorProbeSetupIndex("probe,x");
            Assert.That(model.SelectedIndex, Is.EqualTo(0), "unreadable text selects the default");
        }
    }
}
