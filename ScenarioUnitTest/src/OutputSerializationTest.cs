/*
 * Checks that each scenario action type writes its settings to an attribute string with
 * getAttributes and reads one back with UnPackAttributes without changing the text. Most tests
 * first round-trip a freshly built action. They then feed the same instance hand-written strings
 * and require an exact copy back, or, for strings with an altered value or layout, require the
 * output to differ without checking what it holds. Fixture setup fixes the scenario version at 4.1
 * and builds a ScenEdit before any test runs, so every test depends on that process-wide state.
 * Each test body sits in a try/catch that reports any exception, failed assertions included,
 * through Assert.Fail with its text and stack trace.
 */
using System;
using NUnit.Framework;

using SimMan;

namespace ScenarioUnitTest
{
    [TestFixture]
    public class OutputSerializationTest
    {                
        /// <summary>
        /// Set only in AirwayActionSAPSSerialization, which hands its whole test body to RunInSTA
        /// as a delegate; no other test in this fixture touches it.
        /// </summary>
        CrossThreadTestRunner runner;
        
        /// <summary>
        /// Runs once before the tests of this fixture; an exception here is turned into
        /// Assert.Fail, which NUnit reports against the whole fixture rather than one test.
        /// </summary>
        [TestFixtureSetUp]
        public void TestFixtureSetUp()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.TestFixtureSetUp");                
                // The version is set first so it is already in place when the ScenEdit below and
                // every action in the tests are constructed; the two console lines echo the
                // resulting mode and version into the test log.
                RuntimeModeController.SetScenarioVersion(4,1);
                Console.WriteLine("Are we running SimMan mode? "+(RuntimeModeController.IsSimManMode() ? "Yes" : "No"));
                Console.WriteLine("CurrentScenarioVersion: "+RuntimeModeController.CurrentScenarioVersionMajor()+"."+RuntimeModeController.CurrentScenarioVersionMinor());

                CommandLineArgs args = new CommandLineArgs(new string[] {"DisableDiagram=true", "DisableMyDocuments=true"});

                // The ScenEdit is built with a null argument and then given the code-generation
                // version string "4.1-SimMan", which matches the 4.1 passed to SetScenarioVersion
                // above.
                ScenEdit m_scenEdit = new ScenEdit(null);
                m_scenEdit.setLoadedScenarioCodeGenVersionString("4.1-SimMan");
            }
            catch(Exception ex)
            {
                // Only the stack trace is printed and passed to Assert.Fail here, not the
                // exception text, unlike the catch blocks in the tests below.
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail(ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Only logs; nothing created in fixture setup is disposed or reset afterwards.
        /// </summary>
        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
            Console.WriteLine("OutputSerializationTest.TestFixtureTearDown");
        }

        /// <summary>
        /// Empty per-test hooks: every test constructs its own action, so nothing is reset between
        /// tests, while the version and ScenEdit from fixture setup persist across all of them.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
        }

        [TearDown]
        public void TearDown()
        {
        }

        /// <summary>
        /// Covers only the round trip of a default AirwayAction; no hand-written string is checked
        /// for this type.
        /// </summary>
        [Test]
        public void AirwayActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.AirwayActionSerialization()");

                AirwayAction actionOne = new AirwayAction();
                // Default state to string, string back into the same object, then to string again;
                // equal strings show that UnPackAttributes reads every field getAttributes writes,
                // in a form getAttributes then reproduces.
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                // The "\n\r" puts the second string on its own line in the log so the two can be
                // compared by eye when the assertion fails.
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                // A failure here throws AssertionException, which the catch below also takes and
                // re-reports through Assert.Fail together with its full text and trace.
                Assert.AreEqual(attributeStringOne, attributeStringTwo);
        
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void BleedingActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.BleedingActionSerialization()");

                BleedingAction actionOne = new BleedingAction();
                // The default round trip must pass before the older string is tried, because a
                // failed assertion jumps straight to the catch and skips the rest of the test.
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);
                
                // Older string of five DOC entries joined by " ;", with a trailing space after the
                // last entry and no final semicolon; the output must match character for
                // character, so entry order, spacing and each value, such as 12 for the lower-port
                // pulse strength, all have to survive.
                string oldFormatString = "DOC type=\"INT\" name=\"Lower Port setBloodPulseStrength (percent)\" value=\"12\" ;"+
                                         "DOC type=\"BOOL\" name=\"enable lower port blood valve (bool)\" value=\"1\" ;"+
                                         "DOC type=\"BOOL\" name=\"enable upper port blood valve (bool)\" value=\"0\" ;"+
                                         "DOC type=\"INT\" name=\"Lower Port setBleedingMode\" value=\"1\" ;"+
                                         "DOC type=\"INT\" name=\"Upper Port setBleedingMode\" value=\"2\" ";
                // Unpacking into the same instance replaces the state left by the round trip
                // above, so the second comparison depends only on this string.
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void BPActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.BPActionSerialization()");

                BPAction actionOne = new BPAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Older positional format: five semicolon-separated fields, one of them a letter,
                // ending in a trailing semicolon that must also come back in the output.
                string oldFormatString = "110;70;2;G;1;";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void BreathingActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.BreathingActionSerialization()");

                BreathingAction actionOne = new BreathingAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Two fields, a number and a letter, with a trailing semicolon; the output must
                // reproduce it exactly.
                string oldFormatString = "11;X;";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);
        }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void DebriefCommentActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.DebriefCommentActionSerialization()");

                DebriefCommentAction actionOne = new DebriefCommentAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);
        
                // The second field is a single space and the last is free text with no closing
                // semicolon; both must come back unchanged, so the space can be neither trimmed
                // nor dropped.
                string oldFormatString = "1; ;-1;My comment";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void EnergyThresholdActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.EnergyThresholdActionSerialization()");

                EnergyThresholdAction actionOne = new EnergyThresholdAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // A DOUBLE entry written as "100" has to be written back as exactly "100", with no
                // added decimal part, for this equality to hold.
                string oldFormatString = "MODEL type=\"DOUBLE\" name=\"overrideDefibEnergyThreshold\" value=\"100\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Same entry with 120: the test requires only that the output differ, so the
                // action does not carry this value through unchanged; what it writes instead is
                // not checked.
                oldFormatString = "MODEL type=\"DOUBLE\" name=\"overrideDefibEnergyThreshold\" value=\"120\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void EyesActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.EyesActionSerialization()");

                EyesAction actionOne = new EyesAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Eight entries, one DOC followed by seven MODEL, with the single-eye pupil entry
                // last; this order and spacing must be reproduced exactly.
                string oldFormatString = "DOC type=\"INT\" name=\"SAPS_linkedPupils\" value=\"0\" ;"+
                    "MODEL type=\"INT\" name=\"reducedPapillaeSpeedMode\" value=\"1\" ;"+
                    "MODEL type=\"INT\" name=\"overrideNoPupilResponse\" value=\"0\" ;" +
                    "MODEL type=\"INT\" name=\"overrideOpenEyesLeft\" value=\"1\" ;" +
                    "MODEL type=\"INT\" name=\"overrideOpenEyesRight\" value=\"1\" ;" +
                    "MODEL type=\"INT\" name=\"overrideHalfWayOpen\" value=\"1\" ;" +
                    "MODEL type=\"INT\" name=\"blinkingFrequenzy\" value=\"1\" ;" +
                    "MODEL type=\"INT\" name=\"overrideNoPupilResponseSingleEye\" value=\"0\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Nine entries: the single-eye pupil entry appears both fourth and last and the
                // entries between are shifted; the output must differ from this input, so a
                // duplicated or moved entry is not echoed back verbatim.
                oldFormatString = "DOC type=\"INT\" name=\"SAPS_linkedPupils\" value=\"0\" ;"+
                                    "MODEL type=\"INT\" name=\"reducedPapillaeSpeedMode\" value=\"1\" ;"+
                                    "MODEL type=\"INT\" name=\"overrideNoPupilResponse\" value=\"0\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideNoPupilResponseSingleEye\" value=\"0\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideOpenEyesLeft\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideOpenEyesRight\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideHalfWayOpen\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"blinkingFrequenzy\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideNoPupilResponseSingleEye\" value=\"0\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void FluidsActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.FluidsActionSerialization()");
                FluidsAction actionOne = new FluidsAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Seven MODEL override entries, each 0 or 1, which must round-trip exactly.
                string oldFormatString = "MODEL type=\"INT\" name=\"overrideUrineFlowType\" value=\"1\" ;"+
                                        "MODEL type=\"INT\" name=\"overrideSecretionFroth\" value=\"0\" ;" +
                                        "MODEL type=\"INT\" name=\"overrideSecretionMouth\" value=\"1\" ;" +
                                        "MODEL type=\"INT\" name=\"overrideSecretionNose\" value=\"0\" ;" +
                                        "MODEL type=\"INT\" name=\"overrideSecretionEars\" value=\"1\" ;" +
                                        "MODEL type=\"INT\" name=\"overrideSecretionSweat\" value=\"0\" ;" +
                                        "MODEL type=\"INT\" name=\"overrideSecretionEyes\" value=\"1\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Identical to the string above except that the froth entry is 2; the output must
                // differ, so that value is not kept as written.
                oldFormatString = "MODEL type=\"INT\" name=\"overrideUrineFlowType\" value=\"1\" ;"+
                                    "MODEL type=\"INT\" name=\"overrideSecretionFroth\" value=\"2\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideSecretionMouth\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideSecretionNose\" value=\"0\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideSecretionEars\" value=\"1\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideSecretionSweat\" value=\"0\" ;" +
                                    "MODEL type=\"INT\" name=\"overrideSecretionEyes\" value=\"1\" ";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void MediaActionSerialization()
        {
            try
            {
                // The radiology folder is resolved to a full path against the current directory at
                // this point and created if absent, so the dummy file below has a folder to go
                // into.
                string fullRadiologyPath = System.IO.Path.GetFullPath(SimMan.Params.RADIOLOGY_DIR);
                if(!(System.IO.Directory.Exists(fullRadiologyPath))){
                    System.IO.Directory.CreateDirectory(fullRadiologyPath);
                }

                // Joined by plain concatenation, so the file lands inside the folder only when the
                // full path ends in a directory separator.
                string tempFilePath = fullRadiologyPath+"biohazard2.gif";
                // Relative paths used after this line resolve against CodeBase; the radiology path
                // above was already fixed against the earlier current directory.
                System.IO.Directory.SetCurrentDirectory(SimMan.Params.CodeBase);
                // Creates an empty file, or empties an existing one, and closes it at once so no
                // open handle remains while the action is unpacked.
                System.IO.StreamWriter sw = System.IO.File.CreateText(tempFilePath);
                sw.Close();
                Console.WriteLine("OutputSerializationTest.MediaActionSerialization()");

                MediaAction actionOne = new MediaAction();
                // The input ends with the absolute path of the dummy file before "*"; the expected
                // output keeps the first four fields and the "*" but has nothing between them, so
                // getAttributes must leave the path out.
                string mediaActionInput = "biohazard2.gif;0;Radiology 1;0;"+tempFilePath+"*";
                string mediaActionOutput = "biohazard2.gif;0;Radiology 1;0;*";
                
                // No default round trip for this type: the action is checked only after unpacking
                // this one string.
                actionOne.UnPackAttributes(mediaActionInput);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(mediaActionOutput+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(mediaActionOutput, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
}

        [Test]
        public void PulseStrengthActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.PulseStrengthActionSerialization()");

                PulseStrengthAction actionOne = new PulseStrengthAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Five word fields with no trailing semicolon; the output must reproduce them
                // exactly.
                string oldFormatString = "good;weak;no;good;good";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Four fields, the last an unrecognised word; the output must differ, so the
                // action does not echo this string back.
                oldFormatString = "good;weak;no;nogood";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }
        
        [Test]
        public void SoundActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.SoundActionSerialization()");
                SoundAction actionOne = new SoundAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Eight numeric fields with a trailing semicolon; the output must reproduce them
                // exactly.
                string oldFormatString = "1;2;3;4;1;2;3;4;";
            actionOne.UnPackAttributes(oldFormatString);
            attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Same except that the second field is 22; the output must differ.
                oldFormatString = "1;22;3;4;1;2;3;4;";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void TorsoMotionActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.TorsoMotionActionSerialization()");

                TorsoMotionAction actionOne = new TorsoMotionAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // A single field "0" must round-trip exactly.
                string oldFormatString = "0";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                oldFormatString = "5"; // Not a valid breathing pattern anymore
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
        }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void VitalSignsActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.VitalSignsActionSerialization()");
                VitalSignsAction actionOne = new VitalSignsAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // Twenty-six fields with a trailing semicolon, one of them the decimal 0.5, which
                // must come back as the text "0.5" for the strings to match.
                string oldFormatString = "99;3200;3733;3622;570;610;22;17;1;1;10;10;3;100;24;10;9;1;1;1;0.5;0;81;13;741;13;";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);
                
                // Same except that the eighth field is 289 instead of 17; the output must differ,
                // so that value is not kept as written.
                oldFormatString = "99;3200;3733;3622;570;610;22;289;1;1;10;10;3;100;24;10;9;1;1;1;0.5;0;81;13;741;13;";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                Assert.AreNotEqual(oldFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void VocalSoundsActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.VocalSoundsActionSerialization()");
                // No default round trip for this type; the test starts straight from hand-written
                // strings.
                VocalSoundsAction actionOne = new VocalSoundsAction();

                // This string will need changing whenever a new vocal sound file is added!!!
                string oldFormatString = "Difficult breathing;2;5";
                actionOne.UnPackAttributes(oldFormatString);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                // Changing the middle field from 2 to 1 must also round-trip exactly, so both
                // values are accepted.
                oldFormatString = "Difficult breathing;1;5";
                actionOne.UnPackAttributes(oldFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(oldFormatString, attributeStringTwo);

                try 
                {
                    // Here the middle field is 2255 and one of the two calls is expected to throw;
                    // if neither does, Assert.AreEqual(1,0) forces a failure.
                    oldFormatString = "Difficult breathing;2255;5";
                    actionOne.UnPackAttributes(oldFormatString);
                    attributeStringTwo = actionOne.getAttributes();
                    Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                    Assert.AreEqual(1,0);
                }
                catch(AssertionException)
                {
                    // The forced failure is an AssertionException, which the general catch below
                    // would otherwise swallow; rethrowing it lets it reach the outer catch and
                    // fail the test.
                    throw;
                }
                catch(Exception ) // Expected to end up here!
                {

                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void AirwayActionSAPSSerialization()
        {
            try
            {
                // A new runner is made for this test and the whole body is passed to RunInSTA as a
                // delegate; the outer catch sees only the exceptions RunInSTA lets out.
                runner = new CrossThreadTestRunner();
                runner.RunInSTA(delegate()
                {                    
                    Console.WriteLine("OutputSerializationTest.AirwayActionSAPSSerialization()");

                    AirwayActionSAPS actionOne = new AirwayActionSAPS();
                    string attributeStringOne = actionOne.getAttributes();
                    actionOne.UnPackAttributes(attributeStringOne);
                    string attributeStringTwo = actionOne.getAttributes();
                    Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                    Assert.AreEqual(attributeStringOne, attributeStringTwo);
                
                    // Twenty-one fields with a trailing semicolon, mixing 0, 1 and -1; the output
                    // must reproduce them exactly.
                    string oldFormatString = "0;0;0;0;0;1;0;1;0;0;1;1;-1;-1;-1;-1;-1;-1;0;-1;-1;";
                    actionOne.UnPackAttributes(oldFormatString);
                    attributeStringTwo = actionOne.getAttributes();
                    Console.WriteLine(oldFormatString+" == \n\r"+attributeStringTwo);
                    Assert.AreEqual(oldFormatString, attributeStringTwo);
                
                    // The second field is 2 and the last two fields are 0 and 1 instead of -1; the
                    // output must differ.
                    oldFormatString = "0;2;0;0;0;1;0;1;0;0;1;1;-1;-1;-1;-1;-1;-1;0;0;1;";
                    actionOne.UnPackAttributes(oldFormatString);
                    attributeStringTwo = actionOne.getAttributes();
                    Console.WriteLine(oldFormatString+" != \n\r"+attributeStringTwo);
                    Assert.AreNotEqual(oldFormatString, attributeStringTwo);
                });
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

        [Test]
        public void ConvulsionsActionSerialization()
        {
            try
            {
                Console.WriteLine("OutputSerializationTest.ConvulsionsActionSerialization()");

                ConvulsionsAction actionOne = new ConvulsionsAction();
                string attributeStringOne = actionOne.getAttributes();
                actionOne.UnPackAttributes(attributeStringOne);
                string attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(attributeStringOne+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(attributeStringOne, attributeStringTwo);

                // A single DOC entry with a trailing space and no semicolon, which must come back
                // unchanged even though the same instance was round-tripped with its default state
                // first.
                string sapsFormatString = "DOC type=\"INT\" name=\"Current convulsion type\" value=\"1\" ";

                actionOne.UnPackAttributes(sapsFormatString);
                attributeStringTwo = actionOne.getAttributes();
                Console.WriteLine(sapsFormatString+" == \n\r"+attributeStringTwo);
                Assert.AreEqual(sapsFormatString, attributeStringTwo);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace.ToString());
                Assert.Fail("Exception: "+ex.ToString()+"\n\r"+ex.StackTrace.ToString());
            }
        }

    }
}
