namespace Facebook.Unity
{
    /// <summary>
    /// Hide unity delegate.
    /// Used to support resuming after IDP login.
    /// </summary>
    /// <param name="isUnityShown">If set to <c>true</c> then Unity has been shown.</param>
    public delegate void HideUnityDelegate(bool isUnityShown);
}
