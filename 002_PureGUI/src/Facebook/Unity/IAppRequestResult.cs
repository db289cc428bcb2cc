namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// App request result.
    /// </summary>
    public interface IAppRequestResult : IResult
    {
        /// <summary>
        /// Gets the request ID, a unique ID for this request.
        /// </summary>
        /// <value>The request ID.</value>
        string RequestID { get; }

        /// <summary>
        /// Gets the To property which contains the parsed values for the to parameter.
        /// </summary>
        /// <value>To.</value>
        IEnumerable<string> To { get; }
    }
}
