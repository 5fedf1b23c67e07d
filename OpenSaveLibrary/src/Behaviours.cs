namespace OpenSaveLibrary
{
    /// <summary>
    /// How ButtonMultiStatePopup opens its popup: OPEN_WITH_RIGHTMOUSE toggles it with a right click,
    /// RELEASE_RIGHT_MOUSE opens it when the mouse rests on the button (hover timer).
    /// </summary>
    public enum Behaviours
    {
        OPEN_WITH_RIGHTMOUSE,
        RELEASE_RIGHT_MOUSE
    }
}
