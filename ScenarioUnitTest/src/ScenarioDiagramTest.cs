/*
 * Builds one ScenEdit with two frames during fixture setup, inside a delegate passed to RunInSTA,
 * and keeps them in fields that the tests then use directly. One test moves a frame's output
 * counter up and back down and checks that it returns to its start. The other adds a media action
 * made from a dummy file to the first frame and checks the media and x-ray lists the frame
 * reports. Both tests share frame1, so state left by one can be seen by the other.
 */
using System;
using System.Windows.Forms;
using NUnit.Framework;

using SimMan;

namespace ScenarioUnitTest
{
    [TestFixture]
    public class ScenarioDiagramTest
    {        
        /// <summary>
        /// Assigned inside the RunInSTA delegate in fixture setup; they stay null if that delegate
        /// fails before reaching them.
        /// </summary>
        private ScenEdit scenEdit;
        private FrameIconComponent frame1, frame2;
        CrossThreadTestRunner runner;

        [TestFixtureSetUp]
        public void TestFixtureSetUp()
        {
            try
            {
                Console.WriteLine("ScenarioDiagramTest.TestFixtureSetUp");
                RuntimeModeController.SetScenarioVersion(4,1);
                Console.WriteLine("Are we running SimMan mode? "+(RuntimeModeController.IsSimManMode() ? "Yes" : "No"));
                Console.WriteLine("CurrentScenarioVersion: "+RuntimeModeController.CurrentScenarioVersionMajor()+"."+RuntimeModeController.CurrentScenarioVersionMinor());

                CommandLineArgs args = new CommandLineArgs(new string[] {"DisableMyDocuments=true"});

                runner = new CrossThreadTestRunner();
                runner.RunInSTA(delegate()
                {
                    scenEdit = new ScenEdit(null);
                    scenEdit.setLoadedScenarioCodeGenVersionString("4.1-SimMan");
                    // Both frames are created at position 0,0; only frame1 is used by the tests.
                    frame1 = scenEdit.createFrame("TestFrame1",0,0);
                    frame2 = scenEdit.createFrame("TestFrame2",0,0);
                    // Creates two frames
                });
              
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail(ex.StackTrace.ToString());
            }
        }

        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
            Console.WriteLine("ScenarioDiagramTest.TestFixtureTearDown");
        }

        [SetUp]
        public void SetUp()
        {
        }

        [TearDown]
        public void TearDown()
        {
        }

        [Test]
        public void FrameOutputTests()
        {
            try
            {
                Console.WriteLine("FrameTests");

                // Fails early if fixture setup did not produce frame1.
                Assert.AreNotEqual(frame1, null);
                // The start value is read rather than assumed, so the check holds whatever count
                // the frame began with; addOutput and decOutputCounter must each move it by
                // exactly one, so a start of 1 goes to 11 and back to 1.
                int originalIndex = frame1.getOutputCounter();
                for(int i = 0;i < 10;i++){
                    frame1.addOutput();
                }
                Console.WriteLine(originalIndex+10+" == \n\r"+frame1.getOutputCounter());
                Assert.AreEqual(originalIndex+10, frame1.getOutputCounter());

                for(int i = 0;i < 10;i++){
                    frame1.decOutputCounter();
                }
                Console.WriteLine(originalIndex+" == \n\r"+frame1.getOutputCounter());
                Assert.AreEqual(originalIndex, frame1.getOutputCounter());

                Assert.AreEqual(frame1.IsAnyLinksMissing(),false);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void FrameAddActionTest()
        {
            // Unlike the other tests, this body has no try/catch, so an exception fails the test
            // directly with its own message.
            MediaAction mediaA = new MediaAction();
            
            // Create a temporary file to use as a media action
            Console.WriteLine("Create temporary file");
            string fullRadiologyPath = System.IO.Path.GetFullPath(SimMan.Params.RADIOLOGY_DIR);
            if(!(System.IO.Directory.Exists(fullRadiologyPath))){
                System.IO.Directory.CreateDirectory(fullRadiologyPath);
            }
            string tempFilePath = fullRadiologyPath+"biohazard2.gif";
            System.IO.Directory.SetCurrentDirectory(SimMan.Params.CodeBase);
            
            System.IO.StreamWriter sw = System.IO.File.CreateText(tempFilePath);
            sw.Close();

            // Add the temp file to the media action
            Console.WriteLine("Add the temp file to the MediaAction");
            string mediaActionInput = "biohazard2.gif;0;Radiology 1;0;"+tempFilePath+"*";

            mediaA.UnPackAttributes(mediaActionInput);

            // Add the action to a frame
            Console.WriteLine("Add media action to frame1");
            // The action reaches the frame as its name, identification, associated code and the
            // attribute string produced after unpacking.
            int ret = frame1.AddItemToActions(mediaA.Name,mediaA.getIdentification(),
                mediaA.getAssociatedCode(),mediaA.getAttributes());

            Assert.AreEqual(ret, 1); // Success!

            Console.WriteLine("Check used media files");
            // The frame reports the media file in the same path-free form that MediaAction's
            // getAttributes yields.
            Assert.AreEqual(frame1.getUsedMediaFiles(), "biohazard2.gif;0;Radiology 1;0;*");

            Console.WriteLine("Check used xrays");
            // A frame holding only this radiology media action reports no x-rays as null rather
            // than as an empty string.
            Assert.AreEqual(frame1.getUsedXRays(), null);
             
        }
    }
}
