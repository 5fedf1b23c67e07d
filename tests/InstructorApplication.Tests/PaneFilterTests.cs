/*
 * Checks PaneManager.GetPanes, which picks the panes to show from the session mode, manikin, RQID
 * flag and feature list. Setup creates a manager from null and adds five bare panes through the
 * private AddBaseControl. Each pane gets its supported modes and its manikin and feature
 * restrictions. The QCPR flag on a shared singleton also filters panes, so it is set to false
 * before and after every test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FensaRel;
using NUnit.Framework;
using Zalrevel.ManikinCapabilitiesHelper;
using ManikinNameEnum = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum;

namespace InstructorApplication.Tests
{
    /// <summary>
    /// The panes shown per session mode, manikin and features (PaneManager.GetPanes over PaneBase's restrictions).
    /// PaneManager.Setup builds the program's own panes, whose views are WPF (not loadable on Mono), so the panes
    /// are added through Setup's own AddBaseControl with the restrictions Setup gives them.
    /// </summary>
    public class PaneFilterTests
    {
        PaneManager manager;

        /// <summary>
        /// Invokes the private AddBaseControl by reflection, so renaming it or changing its
        /// parameters breaks this helper at run time, not at compile time.
        /// </summary>
        PaneBase Add(string id, SessionModeEnum supported)
        {
            var pane = new PaneBase { ContentId = id };
            typeof(PaneManager).GetMethod("AddBaseControl", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(manager, new object[] { pane, supported });
            return pane;
        }

        List<string> Shown(bool patientCase, ManikinNameEnum manikin, bool rqid, params SimulatorFeaturesEnum[] features)
        {
            return manager.GetPanes(patientCase, manikin, rqid, features.ToList()).ConvertAll(p => p.ContentId);
        }

        [SetUp]
        public void PanesAsSetupRestrictsThem()
        {
            PerformanceManager.Instance.QCPRDisabled = false;
            manager = new PaneManager(null);
            Add("PatientCaseOnly", SessionModeEnum.PatientCase);
            // CPR is allowed in three modes and excluded, by the false restriction, on the one
            // manikin given. All other manikins still see it.
            Add("CPR", SessionModeEnum.PatientCase | SessionModeEnum.Scenario | SessionModeEnum.QCPR).RestrictManikin(ManikinNameEnum.SimMan3G, false);
            PaneBase obstetrics = Add("ObstetricsView", SessionModeEnum.Scenario);
            // With AllowNotRestrictedManikins(false), the pane shows only on manikins restricted
            // with true. The manikin that CPR excludes therefore sees neither obstetrics pane.
            obstetrics.AllowNotRestrictedManikins(false);
            obstetrics.RestrictManikin(ManikinNameEnum.Victoria, true);
            PaneBase ctg = Add("CTGOptions", SessionModeEnum.Scenario);
            ctg.AllowNotRestrictedManikins(false);
            ctg.RestrictManikin(ManikinNameEnum.MEMO, true);
            ctg.RestrictManikin(ManikinNameEnum.Victoria, true);
            // CTGOptions also needs the MaternalMonitor feature. Without that feature in the list,
            // the pane is left out, as the second scenario assertion shows.
            ctg.RestrictFeature(SimulatorFeaturesEnum.MaternalMonitor, true);
            Add("PRIVIVIKInstructorDisplay", SessionModeEnum.RQID);
        }

        [TearDown]
        public void QCPREnabled() => PerformanceManager.Instance.QCPRDisabled = false;

        [Test]
        public void ScenarioShowsThePanesOfTheManikinAndItsFeatures()
        {
            Assert.That(Shown(false, ManikinNameEnum.Victoria, false, SimulatorFeaturesEnum.MaternalMonitor),
                Is.EqualTo(new[] { "CPR", "ObstetricsView", "CTGOptions" }));
            Assert.That(Shown(false, ManikinNameEnum.Victoria, false), Is.EqualTo(new[] { "CPR", "ObstetricsView" }));
            Assert.That(Shown(false, ManikinNameEnum.SimMan3G, false, SimulatorFeaturesEnum.MaternalMonitor), Is.Empty);
        }

        [Test]
        public void PatientCaseWinsOverRqidAndRqidAddsTheScenarioPanes()
        {
            // When patientCase is true, the RQID flag adds nothing. When it is false, RQID shows
            // the scenario panes that the manikin allows, plus the RQID-only pane.
            Assert.That(Shown(true, ManikinNameEnum.SimMan, true), Is.EqualTo(new[] { "PatientCaseOnly", "CPR" }));
            Assert.That(Shown(false, ManikinNameEnum.SimMan, true), Is.EqualTo(new[] { "CPR", "PRIVIVIKInstructorDisplay" }));
        }

        [Test]
        public void QcprPanesHideWhileQcprIsDisabled()
        {
            // Disabling QCPR hides CPR, which lists QCPR among its modes, even in a patient-case
            // session that CPR also supports.
            PerformanceManager.Instance.QCPRDisabled = true;
            Assert.That(Shown(true, ManikinNameEnum.SimMan, false), Is.EqualTo(new[] { "PatientCaseOnly" }));
        }

        [Test]
        public void ASecondPaneWithTheSameIdIsNotAdded()
        {
            // The duplicate id is dropped. The earlier scenario-only ObstetricsView therefore
            // still keeps that id out of the patient-case list.
            Add("ObstetricsView", SessionModeEnum.PatientCase);
            Assert.That(Shown(true, ManikinNameEnum.Victoria, false), Is.EqualTo(new[] { "PatientCaseOnly", "CPR" }));
        }
    }
}
