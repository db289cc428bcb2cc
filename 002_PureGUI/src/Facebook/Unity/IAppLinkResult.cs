namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// App link result interface.
    /// </summary>
    public interface IAppLinkResult : IResult
    {
        /// <summary>
        /// Gets the url.
        /// </summary>
        /// <value>The url.</value>
        string Url { get; }

        /// <summary>
        /// Gets the target url.
        /// </summary>
        /// <value>The target url.</value>
        string TargetUrl { get; }

        /// <summary>
        /// Gets the ref.
        /// </summary>
        /// <value>The ref. User supplied value for tracking where the app link came from.</value>
        string Ref { get; }

        /// <summary>
        /// Gets the extras.
        /// </summary>
        /// <value>The extras. Contains any other data specified in the al_applink_data key of the JSON object.</value>
        IDictionary<string, object> Extras { get; }
    }
}
