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
		/// <summary>
		/// The name the instructor program publishes after a preset comment: the same clearing of the search box.
		/// </summary>
		Refresh = CLEAR,
	}
}
