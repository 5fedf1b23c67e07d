namespace FensaRel
{
	/// <summary>
	/// Three states, so a control can stay visible but inactive instead of being hidden.
	/// </summary>
	public enum ControlVisibleState
	{
		Active,
		Inactive,
		Hidden,
		// Other names the callers use for the same states.
		Visible = Active,
		VisibleActive = Active,
		Enabled = Active,
		Collapsed = Hidden
	}
}
