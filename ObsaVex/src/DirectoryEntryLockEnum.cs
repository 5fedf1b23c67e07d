namespace ObsaVex
{
    /// <summary>
    /// Why a scenario, theme or patient case in the selection tree cannot be started. An entry is unlocked
    /// (NotLocked, which the scenario list also calls none) until a licence, download, subscription or expiry
    /// check locks it.
    /// </summary>
    public enum DirectoryEntryLockEnum
    {
        NotLocked = 0,
        none = NotLocked,
        IotNotLocked,
        Locked,
        LockedHasExpiryDateHasExpired,
        LockedHasExpiryDateNotExpired,
        LockedNotAvailablePC,
        LockedNotAvailableSC,
        NoScenarioFile,
        NoSubscription,
        Not3G,
        NotDownloaded,
        NotForThen,
        ScenarioLocked,
        ScenarioNotDownloaded,
        TooOldScenario,
    }
}
