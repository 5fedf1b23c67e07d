namespace FensaRel
{
	/// <summary>
	/// Severity levels are general-purpose terms used to define the importance of events within the Cpr UI.
	/// </summary>
	public enum SeverityLevel
	{
		/// <summary>
		/// OK
		/// </summary>
		Green,
		/// <summary>
		/// Warning
		/// </summary>
		Orange,
		/// <summary>
		/// Alert
		/// </summary>
		Red,
		/// <summary>
		/// Notification
		/// </summary>
		Blue
	}
}
