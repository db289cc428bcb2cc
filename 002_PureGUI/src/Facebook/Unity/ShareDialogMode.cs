namespace Facebook.Unity
{
    /// <summary>
    /// Share dialog mode.
    /// These control the modes that the native and web share dialogs will attempt to operate in.
    /// </summary>
    public enum ShareDialogMode
    {
        /// <summary>
        /// AUTOMATIC
        /// </summary>
        AUTOMATIC,

        /// <summary>
        /// NATIVE
        /// </summary>
        NATIVE,

        /// <summary>
        /// WEB
        /// </summary>
        WEB,

        /// <summary>
        /// FEED
        /// </summary>
        FEED,
    }
}
