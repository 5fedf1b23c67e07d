using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using FensaRel.Ctg;
using FensaRel.Obstetrics;
using FensaRel.SimStore2020SupportMaterial;
using LLEAP.ScenarioCloud;
using LLEAP.ScenarioCloud.API_Dataformat;
using NetParamLibCS;
using NUnit.Framework;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Tests
{
    /// <summary>The commands and lists of the dialogs joined to their view models (issue 23).</summary>
    public class JoinedDialogsTests
    {
        [Test]
        public void FhrChangeApply_SendsTheChangeAsATransitionAndClosesTheDialog()
        {
            var vm = new InstantTrend_VM(AllResponsesEnum.R_Baby_Ctg);
            bool closed = false;
            vm.RequestClose += () => closed = true;
            var sent = new StringWriter();
            var listener = new TextWriterTraceListener(sent);
            Trace.Listeners.Add(listener);
            vm.NewValue = vm.Value + 30;
            vm.ApplyCmd.Execute(null);
            Trace.Listeners.Remove(listener);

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

        [Test]
        public void SupportMaterialLoad_AnnouncesTheItemListsWithTheLinksTheirButtonsOpen()
        {
            string content = Path.Combine(Path.GetTempPath(), "sm-" + Path.GetRandomFileName());
            ScenarioCloudManager.Get()._ContentManager.ContentFolder = content;
            string id = Path.GetRandomFileName();
            ScenarioCloudManager.Get().AddLocalScenario(new ScenarioSimplified { _id = id });
            Directory.CreateDirectory(Path.Combine(content, id));
            File.WriteAllText(Path.Combine(content, id, "SupportMaterial.json"),
                "{scenario:{additionalSimulationEquipment:[{name:{en:'Defibrillator'}, link:'https://example.org/defib'}]}}");
            try
            {
                var vm = new SimStore2020SupportMaterial_ViewModel(Path.Combine(content, id, "scenario.scx"));
                var changed = new List<string>();
                vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                vm.LoadSimStoreSupportMaterial();

                CollectionAssert.Contains(changed, "");
                Assert.AreEqual("https://example.org/defib", vm.AdditionalSimEq[0].AddSimLink);
            }
            finally
            {
                Directory.Delete(content, true);
            }
        }
    }
}
