namespace Facebook.Unity
{
    /// <summary>
    /// Init delegate.
    /// Used with the optional Init API for apps not wanting to use the automatic init on start up
    /// </summary>
    public delegate void InitDelegate();
}
