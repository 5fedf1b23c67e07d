using System.Windows;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Search commands for the event views.
	/// </summary>
	public enum EventSearchEnum
	{
		/// <summary>
		/// Returns the focus to search when you press Ctrl+F. This should be used when you search the whole window, not only one editor.
		/// </summary>
		SearchFocus,
		/// <summary>
		/// Clears the search box.
		/// </summary>
		CLEAR,
	}
}
