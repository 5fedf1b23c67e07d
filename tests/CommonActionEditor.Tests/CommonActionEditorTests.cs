/*
 * Checks, with NUnit, how CommonActionUtils sorts probable events into category trees and edits
 * item lists, how DrugList groups routes per drug, and how DrugAliasList reads, writes and loads
 * comma-separated alias files. Small helpers wrap ProbEvent and CommonActionItem construction, so
 * each expected value can be traced back to the arguments. The alias tests share a fresh temporary
 * folder that is created before each test and deleted after it. The load tests change the UI
 * culture or close pop-up forms from a timer, and restore state in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonActionModel;
using NUnit.Framework;

namespace CommonActionEditor.Tests
{
    public class CommonActionUtilsTests
    {
        /// <summary>
        /// Sets only the tag and the three category/order pairs; the other text fields stay empty
        /// and the last number is zero.
        /// </summary>
        static ProbEvent Ev(string tag, string abc, int abcOrder, string one23, int one23Order, string user, int userOrder)
        {
            return new ProbEvent(tag, abc, abcOrder, one23, one23Order, user, userOrder, "", "", "", "", "", 0);
        }

        /// <summary>
        /// Builds one fresh item per key, in argument order; lists are compared through Keys, so
        /// the items need no other setup.
        /// </summary>
        static List<CommonActionItem> Items(params string[] keys)
        {
            return keys.Select(k => new CommonActionItem(k)).ToList();
        }

        static string[] Keys(List<CommonActionItem> list)
        {
            return list.Select(i => i.Key).ToArray();
        }

        [Test]
        public void BuildUpActions_FillsEachTreeInItsOrderAndRenumbers()
        {
            // Tree 0 has categories C and X, tree 1 only 1, and tree 2 only U, so b's one23
            // category 2 and c's user category V match nothing.
            ProbEvent a = Ev("CPR", "C", 7, "1", 2, "U", 3);
            ProbEvent b = Ev("Airway", "C", 2, "2", 1, "U", 3);
            ProbEvent c = Ev("", "C", 2, "1", 1, "V", 9);
            var events = new List<ProbEvent> { a, b, c };
            var categories = new List<List<CommonActionItem>> { Items("C", "X"), Items("1"), Items("U") };
            var actions = new List<List<List<CommonActionItem>>> { new List<List<CommonActionItem>>(),
                new List<List<CommonActionItem>>(), new List<List<CommonActionItem>>() };

            // Tree 0 sorts a(7), b(2) and c(2) by ABC order into b, c, a and renumbers them 1, 2,
            // 3.
            CommonActionUtils.BuildUpActions(events, actions, categories);

            // Equal orders keep their encounter order; an empty tag is marked invalid.
            Assert.That(Keys(actions[0][0]), Is.EqualTo(new[] { "Airway", " InvalidTag", "CPR" }));
            Assert.That(actions[0][1], Is.Empty);
            // Tree 1 takes c (order 1) and a (order 2); b's category 2 is absent, so b is not
            // placed and keeps its order 1.
            Assert.That(Keys(actions[1][0]), Is.EqualTo(new[] { " InvalidTag", "CPR" }));
            // a and b tie at user order 3, stay in encounter order and are renumbered 1 and 2; c's
            // unmatched V leaves its 9 untouched.
            Assert.That(Keys(actions[2][0]), Is.EqualTo(new[] { "CPR", "Airway" }));
            Assert.That(new[] { b.getABCOrder(), c.getABCOrder(), a.getABCOrder() }, Is.EqualTo(new[] { 1, 2, 3 }));
            Assert.That(new[] { c.getOne23Order(), a.getOne23Order(), b.getOne23Order() }, Is.EqualTo(new[] { 1, 2, 1 }));
            Assert.That(new[] { a.getUserOrder(), b.getUserOrder(), c.getUserOrder() }, Is.EqualTo(new[] { 1, 2, 9 }));
        }

        [Test]
        public void GetProbableEventFromDefault_UsesDefaultOrParsesDrugAndRoute()
        {
            var defaults = new List<ProbEvent> { new ProbEvent("Defib", "A", 4, "", 0, "", 0, "doc", "DEFIB", "R", "T", "AU", 0) };

            // A tag that equals a default's tag copies that default's doc, route, toggle and auto
            // fields, but the ABC category comes back empty instead of A.
            ProbEvent fromDefault = CommonActionUtils.GetProbableEventFromDefault("Defib", defaults, new List<ProbEvent>());
            Assert.That(new[] { fromDefault.getTag(), fromDefault.getDocParam(), fromDefault.getRoute(),
                fromDefault.getToggleEvent(), fromDefault.getAutoEvent(), fromDefault.getABCCategory() },
                Is.EqualTo(new[] { "Defib", "doc", "R", "T", "AU", "" }));

            // With no default match, "name, route" text is split at the comma and both parts are
            // trimmed; a null third argument is accepted.
            ProbEvent drug = CommonActionUtils.GetProbableEventFromDefault("EPINEPHRINE , IO", defaults, null);
            Assert.That(drug.getTag(), Is.EqualTo("EPINEPHRINE"));
            Assert.That(drug.getRoute(), Is.EqualTo("IO"));

            // ATROPINE with IM keeps the drug name, but the route comes back empty.
            ProbEvent wrongRoute = CommonActionUtils.GetProbableEventFromDefault("ATROPINE, IM", defaults, null);
            Assert.That(new[] { wrongRoute.getTag(), wrongRoute.getRoute() }, Is.EqualTo(new[] { "ATROPINE", "" }));

            // Text whose first part is not a known drug is kept whole as the tag, comma included,
            // with no route.
            ProbEvent unknown = CommonActionUtils.GetProbableEventFromDefault("Oxygen, mask", defaults, null);
            Assert.That(new[] { unknown.getTag(), unknown.getRoute() }, Is.EqualTo(new[] { "Oxygen, mask", "" }));
        }

        [Test]
        public void ListHelpers_FindCopyJoinAndRemove()
        {
            List<CommonActionItem> list = Items("A", "B", "C", "D");
            // A fresh item with the same key is found, so matching does not rely on the same
            // instance; a key that is not present yields the list count, 4.
            Assert.That(CommonActionUtils.FindCategoryIndex(list, new CommonActionItem("C")), Is.EqualTo(2));
            Assert.That(CommonActionUtils.FindCategoryIndex(list, new CommonActionItem("Z")), Is.EqualTo(4));

            // The copy is a separate list holding the same item objects, so removing from it
            // leaves the source at four entries.
            List<CommonActionItem> copy = CommonActionUtils.DuplicateList(list);
            copy.RemoveAt(0);
            Assert.That(list.Count, Is.EqualTo(4));
            Assert.That(copy[0], Is.SameAs(list[1]));
            Assert.That(Keys(CommonActionUtils.ConcatenateList(list, Items("E"))), Is.EqualTo(new[] { "A", "B", "C", "D", "E" }));

            // RemoveAllAboveSelected returns the selection and everything after it;
            // RemoveAllBelowSelected edits the list in place and keeps everything up to and
            // including the selection.
            Assert.That(Keys(CommonActionUtils.RemoveAllAboveSelected(Items("A", "B", "C", "D"), new CommonActionItem("C"))),
                Is.EqualTo(new[] { "C", "D" }));
            List<CommonActionItem> below = Items("A", "B", "C", "D");
            CommonActionUtils.RemoveAllBelowSelected(below, new CommonActionItem("B"));
            Assert.That(Keys(below), Is.EqualTo(new[] { "A", "B" }));

            // Only the first B in the list that holds it is removed; the later duplicate stays.
            var lists = new List<List<CommonActionItem>> { Items("A"), Items("B", "C", "B") };
            CommonActionUtils.RemoveFromList(lists, new CommonActionItem("B"));
            Assert.That(Keys(lists[1]), Is.EqualTo(new[] { "C", "B" }));
        }

        [Test]
        public void GenerateAvailableGroups_ListsSymbolsDigitsLettersWithDescriptions()
        {
            List<CommonActionItem> groups = CommonActionUtils.GenerateAvailableGroups();

            // Keys run '!' and '#', then the digits 1 to 9 with no 0, then A to Z.
            Assert.That(string.Concat(Keys(groups)), Is.EqualTo("!#123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"));
            string dashes = new string('-', 200);
            Assert.That(groups[0].ToString(), Is.EqualTo("! " + dashes));
            string m = groups.Single(g => g.Key == "M").ToString();
            // A described group writes its label over the 200-dash field from offset 8: 8 dashes,
            // the 12-character "< Medicine >", then 180 dashes keep the width at 200, and the
            // label is repeated after three spaces.
            Assert.That(m, Is.EqualTo("M " + dashes.Substring(0, 8) + "< Medicine >" + dashes.Substring(20) + "   < Medicine >"));
            Assert.That(groups.Single(g => g.Key == "T").ToString(), Does.EndWith("   < Time >"));
        }
    }

    public class DrugListTests
    {
        [Test]
        public void DrugList_GroupsRoutesPerDrugInNameOrder()
        {
            // Keys come back sorted by name and each DisplayName equals its key, whereas the admin
            // info's display name uses mixed case.
            Assert.That(DrugList.GetKeys(), Is.EqualTo(new[] { "ADENOSINE", "AMIODARONE", "ATROPINE", "EPINEPHRINE", "SALBUTAMOL" }));
            Assert.That(DrugList.GetDrugs().Select(d => d.DisplayName), Is.EqualTo(DrugList.GetKeys()));
            Assert.That(DrugList.ContainsDrug("ATROPINE"), Is.True);

            Drug epi = DrugList.GetDrug("EPINEPHRINE");
            // Routes keep the order IV, IO, IM, and getAdminTypeFromEnum returns INHALATION even
            // for a drug whose routes do not list it.
            Assert.That(epi.AdminTypeList.Values, Is.EqualTo(new[] { "IV", "IO", "IM" }));
            Assert.That(epi.getAdminTypeFromEnum("INHALATION"), Is.EqualTo("INHALATION"));
            // An inhaler picture is listed under the INHALER route name with its real enum.
            Assert.That(DrugList.GetDrug("SALBUTAMOL").AdminTypeList["INHALER"], Is.EqualTo("INHALATION"));
            // GetDrug throws for an unknown name, whereas GetDrugAdminInfo returns null for a
            // route the drug lacks.
            Assert.Throws<KeyNotFoundException>(() => DrugList.GetDrug("Oxygen"));

            Assert.That(DrugList.GetDrugAdminInfo("AMIODARONE", "IV").drugDisplayName, Is.EqualTo("Amiodarone"));
            Assert.That(DrugList.GetDrugAdminInfo("AMIODARONE", "IM"), Is.Null);
            Assert.That(DrugList.IsDrug("ADENOSINE, IV"), Is.True);
            Assert.That(DrugList.IsDrug("Oxygen"), Is.False);
            Assert.That(DrugList.CheckDrugsComplete(), Is.True);
        }

        [Test]
        public void GetAsGenericDrug_TakesTheBracketedKnownName()
        {
            // The bracketed part replaces the text only when it names a known drug; otherwise, or
            // when there are no brackets, the input comes back unchanged.
            Assert.That(DrugList.GetAsGenericDrug("Adrenaline [EPINEPHRINE]"), Is.EqualTo("EPINEPHRINE"));
            Assert.That(DrugList.GetAsGenericDrug("Tylenol [Acetaminophen]"), Is.EqualTo("Tylenol [Acetaminophen]"));
            Assert.That(DrugList.GetAsGenericDrug("ATROPINE"), Is.EqualTo("ATROPINE"));
        }
    }

    public class DrugAliasListTests
    {
        /// <summary>
        /// Per-test folder for the Load tests; a GUID in its name keeps each run's folder distinct.
        /// </summary>
        string dir;

        [SetUp]
        public void SetUp()
        {
            dir = Path.Combine(Path.GetTempPath(), "drugalias_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        [TearDown]
        public void TearDown()
        {
            // The recursive delete also removes the alias files the tests wrote.
            Directory.Delete(dir, true);
        }

        [Test]
        public void ReadWriteAndAdd_RoundTrip()
        {
            var list = new DrugAliasList();
            // Comment lines (indented ones too), the blank line and ",," add nothing. Words are
            // trimmed and lower-cased, the second word is the key and the first its alias, and a
            // third word is ignored. The return value counts all seven lines read.
            int lines = list.Read(new StringReader("# header\n\n  # indented\nTylenol, Acetaminophen, extra\n,,\nPanadol,acetaminophen\nAdrenaline ,Epinephrine\n"));
            Assert.That(lines, Is.EqualTo(7));
            // Key lookup ignores case and aliases keep file order; an unknown key gives an empty
            // result.
            Assert.That(list.GetAliases("ACETAMINOPHEN"), Is.EqualTo(new[] { "tylenol", "panadol" }));
            Assert.That(list.GetAliases("unknown"), Is.Empty);

            // Adding adrenaline again does not duplicate it, so after Write and Read epinephrine
            // has exactly two aliases.
            list.Add("epinephrine", "adrenaline");
            list.Add("epinephrine", "epipen");
            var writer = new StringWriter();
            list.Write(writer);
            var copy = new DrugAliasList();
            copy.Read(new StringReader(writer.ToString()));
            Assert.That(copy.aliases, Is.EqualTo(list.aliases));
            Assert.That(copy.GetAliases("epinephrine"), Is.EqualTo(new[] { "adrenaline", "epipen" }));
        }

        [TestCase("A,b\nonlyone\n", "Not enough comma separated words on line 2")]
        [TestCase("A,b\na, \n", "Empty comma separated words on line 2")]
        public void Read_BadLineThrowsWithLineNumberAndKeepsEarlierLines(string text, string message)
        {
            var list = new DrugAliasList();
            var ex = Assert.Throws<ApplicationException>(() => list.Read(new StringReader(text)));
            Assert.That(ex.Message, Is.EqualTo(message));
            Assert.That(list.GetAliases("b"), Is.EqualTo(new[] { "a" }));
        }

        [Test]
        public void Load_PicksCultureFileThenEnglish()
        {
            File.WriteAllText(Path.Combine(dir, "us.drugalias"), "Tylenol, Acetaminophen\n");
            File.WriteAllText(Path.Combine(dir, "en.drugalias"), "Panadol, Acetaminophen\n");
            // CurrentUICulture is per-thread, so it is restored in finally to keep it from leaking
            // into later tests.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // en-US picks us.drugalias over en.drugalias; for fr-FR no matching file exists,
                // so Load falls back to en.drugalias.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.That(DrugAliasList.Load(dir).GetAliases("acetaminophen"), Is.EqualTo(new[] { "tylenol" }));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.That(DrugAliasList.Load(dir).GetAliases("acetaminophen"), Is.EqualTo(new[] { "panadol" }));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Test]
        public void Load_MissingOrBadFileIsReportedAndGivesWhatWasRead()
        {
            int messages = 0;
            // Load reports problems through a form that must close before Load returns. This timer
            // ticks in that form's message loop, closes each open form and counts it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    messages++;
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                // An empty folder yields no aliases and one report; a bad second line yields the
                // first line's pair and a second report.
                Assert.That(DrugAliasList.Load(dir).aliases, Is.Empty);
                File.WriteAllText(Path.Combine(dir, "en.drugalias"), "Panadol, Acetaminophen\nbad\n");
                Assert.That(DrugAliasList.Load(dir).GetAliases("acetaminophen"), Is.EqualTo(new[] { "panadol" }));
            }
            finally
            {
                timer.Dispose();
            }
            Assert.That(messages, Is.EqualTo(2));
        }
    }
}
