using System;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
	/// <summary>
	/// Same as a regular ListBox except that it ignores
	/// getting the focus.
	/// </summary>
	public class ScenEditListBox : System.Windows.Forms.ListBox
	{
		public ScenEditListBox() : base()
		{
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
		}

		/// <summary>
		/// The empty body skips the base call, so the focus notification is never raised to
		/// listeners.
		/// </summary>
		protected override void OnGotFocus(System.EventArgs e)
		{
		}


	}
}
