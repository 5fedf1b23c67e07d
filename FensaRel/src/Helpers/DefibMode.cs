namespace FensaRel.Helpers
{
    /// <summary>
    /// The AED's analysis mode, as the "PM_defibMonitorMode" parameter holds it: 0 has no rhythm analysis (the
    /// pads cover stays on), any other mode analyses, and Advanced adds the manual-override button.
    /// </summary>
    public enum DefibMode
    {
        noAnalysis = 0,
        Advanced = 2,
    }
}
