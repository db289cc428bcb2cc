namespace Facebook.Unity
{
    /// <summary>
    /// Login result interface.
    /// </summary>
    public interface ILoginResult : IResult
    {
        /// <summary>
        /// Gets the access token if succeeded.
        /// </summary>
        /// <value>The login access token.</value>
        AccessToken AccessToken { get; }
    }
}
