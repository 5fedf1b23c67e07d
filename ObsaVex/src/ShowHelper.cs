/*
 * Shows forms centered over their owner, or on the screen when they have none.
 * ShowCenterOwnerFirstTime keeps a static list of forms it has shown. A later call re-shows such a
 * form in place, and a user close only hides it. A close for any other reason removes it from the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObsaVex
{
    public class ShowHelper
    {
        public static void ShowCenterOwner(Form toShow)
        {
            if (toShow.Owner != null)
            {
                toShow.StartPosition = FormStartPosition.Manual;
                // For example, an owner at X 100 that is 800 wide and a form 400 wide gives X
                // 100+(800-400)/2 = 300. A form larger than its owner gets an offset smaller than
                // the owner's position.
                toShow.Location = new Point(toShow.Owner.Location.X + (toShow.Owner.Width - toShow.Width) / 2, toShow.Owner.Location.Y + (toShow.Owner.Height - toShow.Height) / 2);
            }
            else
            {
                toShow.StartPosition = FormStartPosition.CenterScreen;
            }

            toShow.Show();
            toShow.BringToFront();
        }

        private static List<Form> shownForms = new List<Form>();
        public static void ShowCenterOwnerFirstTime(Form toShow)
        {
            // A form already in the list keeps its last position and is not re-centered.
            if (shownForms.Contains(toShow))
            {
                toShow.Show();
                toShow.BringToFront();
                return;
            }
        
            shownForms.Add(toShow);
            // The handlers are added once per form, since later calls return above.
            toShow.FormClosing += new FormClosingEventHandler(toShow_FormClosing);
            toShow.FormClosed += new FormClosedEventHandler(toShow_FormClosed);
            ShowCenterOwner(toShow);
        }

        private static void toShow_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form form = sender as Form;
            // Only a user close is cancelled and turned into Hide. Other reasons, such as
            // application exit, let the form close, and FormClosed then drops it from the list.
            if (shownForms.Contains(form) && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                form.Hide();
            }
        }

        private static void toShow_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = sender as Form;
                if (shownForms.Contains(form))
                {
                    shownForms.Remove(form);
                }
        }
    }
}
