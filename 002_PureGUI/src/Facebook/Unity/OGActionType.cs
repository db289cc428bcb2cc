namespace Facebook.Unity
{
    /// <summary>
    /// O g action type.
    /// </summary>
    public enum OGActionType
    {
        /// <summary>
        /// SEND
        /// </summary>
        SEND,

        /// <summary>
        /// ASKFOR
        /// </summary>
        ASKFOR,

        /// <summary>
        /// TURN
        /// </summary>
        TURN
    }
}
