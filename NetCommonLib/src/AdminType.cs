namespace NetCommonLib
{
    /// <summary>The administration route of a drug concentration, as the drug library names it.</summary>
    public enum AdminType
    {
        UNKNOWN_ADMIN_TYPE,
        INTRAVENOUS,
        INTRAMUSCULARLY
    }
}
