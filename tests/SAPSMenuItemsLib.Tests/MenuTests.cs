/*
 * Saves context menus with SapsMenuSerialization, loads them back, and checks SAPSMenuRenderer.
 * Menu tests build ContextMenuStrip trees of SAPS items, headings, separators and named drop-down
 * strips, then serialize them. Each strip goes to an XML file named after its Name in the shared
 * menus folder, and each test then deserializes by name into a new strip. Every test uses its own
 * menu names because files are not deleted between tests. The auto-menu tests work on
 * MenuItemMemento lists, and the renderer tests briefly show a strip so that it is laid out before
 * checking.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ElteNo;
using NUnit.Framework;
using SAPSMenuItemsLib;

namespace SAPSMenuItemsLib.Tests
{
    // SapsMenuSerialization reads and writes the "menus" folder beside the running program; the
    // tests make it before the serializer looks for it, and remove it afterwards.
    public class MenuTests
    {
        /// <summary>
        /// Folder beside Application.ExecutablePath, which is the test host's executable.
        /// </summary>
        private string menus;
        /// <summary>
        /// True only when this fixture created the folder, so teardown never deletes a menus folder
        /// that already existed.
        /// </summary>
        private bool made;

        [OneTimeSetUp]
        public void MakeMenusFolder()
        {
            menus = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "menus");
            made = !Directory.Exists(menus);
            Directory.CreateDirectory(menus);
        }

        [OneTimeTearDown]
        public void RemoveMenusFolder()
        {
            if (made)
                Directory.Delete(menus, true);
        }

        private static SAPSToolStripMenuItemBase Item(string text, string parameter, ItemCategory category)
        {
            return new SAPSToolStripMenuItemBase { Text = text, ParameterName = parameter, Category = category };
        }

        private static MenuItemMemento Memento(string text, string parameter, ItemCategory category)
        {
            return new MenuItemMemento { Text = text, ParameterName = parameter, Category = category, Visible = true };
        }

        [Test]
        public void MenuWithSubMenuIsSavedAndLoadedBack()
        {
            // The drop-down's Name gives its own file, TestSub.xml, which the single serializeMenu
            // call on the parent menu also writes.
            var sub = new ContextMenuStrip { Name = "TestSub" };
            sub.Items.Add(Item("Adrenaline", "Adrenaline", ItemCategory.Drug));
            var parent = Item("Drugs", "", ItemCategory.Drug);
            parent.DropDown = sub;
            var actionItem = Item("Check pulse", "Pulse", ItemCategory.Check);
            actionItem.ActionActivationType = ActionType.On_Off;
            // An Internal connection type is expected to load back with DocComponentName "Server".
            actionItem.DocConnectionType = ConnectionType.Internal;
            var menu = new ContextMenuStrip { Name = "TestMain" };
            menu.Items.Add(new SAPSHeadingMenuItem { Text = "Patient" });
            menu.Items.Add(actionItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(parent);

            new SapsMenuSerialization().serializeMenu(menu);
            Assert.That(File.Exists(Path.Combine(menus, "TestSub.xml")), Is.True);

            var loaded = new ContextMenuStrip();
            // The strip is passed by ref. The final flag, when true, leaves out Automatic items,
            // as the third test shows.
            new SapsMenuSerialization().deserializeMenu(ref loaded, "TestMain", false);

            Assert.That(loaded.Items.Count, Is.EqualTo(4));
            Assert.That(loaded.Items[0], Is.InstanceOf<SAPSHeadingMenuItem>());
            Assert.That(loaded.Items[0].Text, Is.EqualTo("Patient"));
            var check = (SAPSToolStripMenuItemBase)loaded.Items[1];
            Assert.That(check.ParameterName, Is.EqualTo("Pulse"));
            Assert.That(check.ActionActivationType, Is.EqualTo(ActionType.On_Off));
            Assert.That(check.DocComponentName, Is.EqualTo("Server"));
            Assert.That(loaded.Items[2], Is.InstanceOf<ToolStripSeparator>());
            var drugs = (SAPSToolStripMenuItemBase)loaded.Items[3];
            Assert.That(drugs.DropDown.Items[0].Text, Is.EqualTo("Adrenaline"));
            // The loaded drop-down must be attached to its parent item, not just filled.
            Assert.That(drugs.DropDown.OwnerItem, Is.SameAs(drugs));
        }

        [Test]
        public void LoadedSubMenuIsSavedAgainUnderItsName()
        {
            var sub = new ContextMenuStrip { Name = "TestResaveSub" };
            sub.Items.Add(Item("Adrenaline", "Adrenaline", ItemCategory.Drug));
            var parent = Item("Drugs", "", ItemCategory.Drug);
            parent.DropDown = sub;
            var menu = new ContextMenuStrip { Name = "TestResave" };
            menu.Items.Add(parent);
            new SapsMenuSerialization().serializeMenu(menu);

            var loaded = new ContextMenuStrip { Name = "TestResave" };
            new SapsMenuSerialization().deserializeMenu(ref loaded, "TestResave", false);
            // The sub file is deleted before the loaded menu is saved again. Its reappearance
            // proves the loaded drop-down kept the name TestResaveSub.
            File.Delete(Path.Combine(menus, "TestResaveSub.xml"));
            new SapsMenuSerialization().serializeMenu(loaded);

            Assert.That(File.Exists(Path.Combine(menus, "TestResaveSub.xml")), Is.True);
        }

        [Test]
        public void AutoMenusOfCategoryAutomaticAreLeftOutOnRequest()
        {
            var sub = new ContextMenuStrip { Name = "TestAutoSub" };
            sub.Items.Add(Item("Event", "Event", ItemCategory.Automatic));
            var parent = Item("Events", "", ItemCategory.Automatic);
            parent.DropDown = sub;
            var menu = new ContextMenuStrip { Name = "TestAuto" };
            menu.Items.Add(parent);
            menu.Items.Add(Item("Check", "Check", ItemCategory.Check));
            new SapsMenuSerialization().serializeMenu(menu);

            var loaded = new ContextMenuStrip();
            // With the flag true, the Automatic "Events" item and its submenu are dropped and only
            // "Check" remains.
            new SapsMenuSerialization().deserializeMenu(ref loaded, "TestAuto", true);

            Assert.That(loaded.Items.Count, Is.EqualTo(1));
            Assert.That(loaded.Items[0].Text, Is.EqualTo("Check"));
        }

        [Test]
        public void LoadingAMissingMenuFileThrows()
        {
            var strip = new ContextMenuStrip();
            // A missing menu file raises FileNotFoundException instead of giving an empty strip.
            Assert.Throws<FileNotFoundException>(() => new SapsMenuSerialization().deserializeMenu(ref strip, "NoSuchMenu", false));
        }

        [Test]
        public void AppendedAutoMenuSkipsKnownParametersAndGroupsByCategory()
        {
            // Writes the memento list straight to TestAppend.xml with XmlFileSerializer, bypassing
            // serializeMenu.
            new XmlFileSerializer<List<MenuItemMemento>>().Serialize(Path.Combine(menus, "TestAppend.xml"), new List<MenuItemMemento>
            {
                Memento("Pulse again", "Pulse", ItemCategory.Check),
                Memento("Saline", "Saline", ItemCategory.Drug),
                Memento("Transfer", "Transfer", ItemCategory.Transfer),
            });
            var all = new List<MenuItemMemento>
            {
                Memento("Pulse", "Pulse", ItemCategory.Check),
                Memento("Adrenaline", "Adrenaline", ItemCategory.Drug),
                Memento("Check", "Check", ItemCategory.Check),
            };

            // "Pulse again" is skipped because parameter Pulse is already present. Saline goes
            // right after Adrenaline, the last Drug item, and before Check. Transfer has no group
            // yet, so it is appended after a new separator memento.
            new SapsMenuSerialization().appendDeserializedAutoMenu(ref all, "TestAppend");

            Assert.That(all.ConvertAll(m => m.IsSeparator ? "|" : m.Text),
                Is.EqualTo(new[] { "Pulse", "Adrenaline", "Saline", "Check", "|", "Transfer" }));
        }

        [Test]
        public void AutoMenuIsSortedByCategoryThenText()
        {
            var strip = new ContextMenuStrip();
            var list = new List<MenuItemMemento>
            {
                Memento("Transfer", "T", ItemCategory.Transfer),
                Memento("Morphine", "M", ItemCategory.Drug),
                Memento("Airway", "A", ItemCategory.Airway),
                Memento("Adrenaline", "Ad", ItemCategory.Drug),
                Memento("Pulse", "P", ItemCategory.Check),
            };

            // Expected: Check group, Drug group sorted by text (Adrenaline before Morphine), then
            // Transfer, each group followed by a separator including the last. The Airway memento
            // is not expected in the result.
            new SapsMenuSerialization().CreateDeserializedAutoMenu(ref strip, list);

            var texts = new List<string>();
            foreach (ToolStripItem item in strip.Items)
                texts.Add(item is ToolStripSeparator ? "|" : item.Text);
            Assert.That(texts, Is.EqualTo(new[] { "Pulse", "|", "Adrenaline", "Morphine", "|", "Transfer", "|" }));
        }

        [Test]
        public void RendererHidesLeadingRepeatedAndTrailingSeparators()
        {
            var strip = new ContextMenuStrip();
            strip.Items.Add(new ToolStripSeparator());
            strip.Items.Add(Item("A", "A", ItemCategory.Check));
            strip.Items.Add(new ToolStripSeparator());
            strip.Items.Add(new ToolStripSeparator());
            strip.Items.Add(Item("B", "B", ItemCategory.Drug));
            strip.Items.Add(new ToolStripSeparator());

            // The strip is shown so its items are laid out, and closed right after
            // updateSeparators.
            strip.Show(0, 0);
            new SAPSMenuRenderer().updateSeparators(strip);
            strip.Close();

            var shown = new List<bool>();
            foreach (ToolStripItem item in strip.Items)
                if (item is ToolStripSeparator) shown.Add(item.Available);
            // Expected separators: the leading one is hidden, the first of the repeated pair is
            // shown and the second hidden, and the trailing one is hidden.
            Assert.That(shown, Is.EqualTo(new[] { false, true, false, false }));
        }

        [Test]
        public void RendererGivesTheHeadingRoomForItsArrow()
        {
            var strip = new ContextMenuStrip { Renderer = new SAPSMenuRenderer() };
            var heading = new SAPSHeadingMenuItem { Text = "Heading" };
            strip.Items.Add(heading);
            strip.Items.Add(Item("A", "A", ItemCategory.Check));
            strip.Show(0, 0);
            using (var bitmap = new Bitmap(strip.Width, strip.Height))
                strip.DrawToBitmap(bitmap, new Rectangle(Point.Empty, strip.Size));
            strip.Close();

            // The expected height adds the renderer's headingHeight and headingToMenuMargin
            // constants to a fixed 22.
            Assert.That(heading.Height, Is.EqualTo(SAPSMenuRenderer.headingHeight + 22 + SAPSMenuRenderer.headingToMenuMargin));
        }
    }
}
