/*
 * Dialog contract: modal show returning a nullable bool, modeless show, close, bring-to-front.
 */
using System;
namespace FensaRel
{
	public interface IDialog
	{
		Nullable<bool> ShowDialog();
		void Show();
		void Close();
		void BringToFront();
	}
}
