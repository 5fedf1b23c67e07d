using System;
using System.IO;
using System.Windows.Forms;
using ElteNo;
using SAPSMenuItemsLib;

namespace SAPSMenuItemsLibExample
{
    // Builds a context menu with a heading, two items and a separator, saves it to menus/Example.xml
    // beside the program, loads it back and shows it with the SAPS renderer for two seconds.
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "menus"));
            var serialization = new SapsMenuSerialization();

            var menu = new ContextMenuStrip { Name = "Example" };
            menu.Items.Add(new SAPSHeadingMenuItem { Text = "Airway" });
            menu.Items.Add(new SAPSToolStripMenuItemBase { Text = "Check airway", ParameterName = "CheckAirway", Category = ItemCategory.Check });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new SAPSToolStripMenuItemBase { Text = "Give oxygen", ParameterName = "Oxygen", Category = ItemCategory.Treatment });
            serialization.serializeMenu(menu);

            var loaded = new ContextMenuStrip { Renderer = new SAPSMenuRenderer() };
            serialization.deserializeMenu(ref loaded, "Example", false);
            foreach (ToolStripItem item in loaded.Items)
                Console.WriteLine(item.GetType().Name + ": " + item.Text);

            var form = new Form { Text = "SAPS menu", Width = 300, Height = 250 };
            var timer = new Timer { Interval = 2000 };
            timer.Tick += (s, e) => { timer.Stop(); loaded.Close(); form.Close(); };
            form.Shown += (s, e) => { loaded.Show(form, 20, 20); timer.Start(); };
            Application.Run(form);
        }
    }
}
