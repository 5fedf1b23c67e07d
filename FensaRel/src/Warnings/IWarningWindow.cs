/*
 * Warning window contract; Navigate can also close the window, and by default it does not.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.Warnings 
{
	public interface IWarningWindow
	{
		void Show();
		void ShowDialog();
		void Close();
		void Navigate(string url, bool closeWindowAlso = false);
		void DoNotShowAgain(bool hide);
	}
}
