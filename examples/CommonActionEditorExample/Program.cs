/*
 * Runs CommonActionUtils, DrugList and DrugAliasList once each on small hand-built data and prints
 * what they return. The three event entries, the three category lists and the three empty action
 * trees are parallel: tree index 0, 1 and 2 matches the category list at that index and the names
 * ABC, 123 and User. The drug lookup and the group and drug listings stand alone. The alias
 * section writes a list to an in-memory string and reads it back into a fresh instance, so the
 * printed aliases come from the read copy, not the one that was filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonActionEditor;
using CommonActionModel;

namespace CommonActionEditorExample
{
    /// <summary>
    /// Orders a few learner actions into the ABC, 123 and user category lists, builds an event from
    /// "drug, route" text, lists the action groups and the drug catalogue, and writes and reads an alias list.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var events = new List<ProbEvent>
            {
                new ProbEvent("Start CPR", "C", 5, "1", 2, "Team", 1, "", "", "", "", "", 0),
                new ProbEvent("Open airway", "A", 1, "1", 1, "Team", 1, "", "", "", "", "", 0),
                new ProbEvent("Check pulse", "C", 3, "2", 1, "Team", 7, "", "", "", "", "", 0),
            };
            var categories = new List<List<CommonActionItem>>
            {
                new List<CommonActionItem> { new CommonActionItem("A"), new CommonActionItem("C") },
                new List<CommonActionItem> { new CommonActionItem("1"), new CommonActionItem("2") },
                new List<CommonActionItem> { new CommonActionItem("Team") },
            };
            // One empty outer list per tree; BuildUpActions fills them, and the printing loop then
            // indexes actions[tree][c] for every category, so it relies on one inner list per
            // category.
            var actions = new List<List<List<CommonActionItem>>>
            {
                new List<List<CommonActionItem>>(), new List<List<CommonActionItem>>(), new List<List<CommonActionItem>>()
            };
            CommonActionUtils.BuildUpActions(events, actions, categories);
            string[] trees = { "ABC", "123", "User" };
            for (int tree = 0; tree < 3; tree++)
                for (int c = 0; c < categories[tree].Count; c++)
                    Console.WriteLine(trees[tree] + " " + categories[tree][c].Key + ": " +
                        string.Join(", ", actions[tree][c].ConvertAll(i => i.Key)));

            // An empty event list and a null third argument are passed, so the event is built from
            // the text alone.
            ProbEvent drug = CommonActionUtils.GetProbableEventFromDefault("EPINEPHRINE, IV", new List<ProbEvent>(), null);
            Console.WriteLine("From \"EPINEPHRINE, IV\": tag " + drug.getTag() + ", route " + drug.getRoute());

            // Groups whose description is empty are skipped, so only described groups are printed.
            foreach (CommonActionItem group in CommonActionUtils.GenerateAvailableGroups())
                if (CommonActionUtils.groupDescription(group.Key).Length > 0)
                    Console.WriteLine("Group " + group.Key + " " + CommonActionUtils.groupDescription(group.Key));

            foreach (Drug d in DrugList.GetDrugs())
                Console.WriteLine("Drug " + d.DisplayName + ": " + string.Join(", ", d.AdminTypeList.Keys));

            var aliases = new DrugAliasList();
            aliases.Add("epinephrine", "adrenaline");
            // A StringWriter keeps the written alias text in memory, so no file is needed for the
            // round trip.
            var text = new StringWriter();
            aliases.Write(text);
            var read = new DrugAliasList();
            read.Read(new StringReader(text.ToString()));
            Console.WriteLine("Aliases of epinephrine: " + string.Join(", ", read.GetAliases("EPINEPHRINE")));
        }
    }
}
