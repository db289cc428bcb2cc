namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Graph result interface.
    /// </summary>
    public interface IGraphResult : IResult
    {
        /// <summary>
        /// Gets the result list, if any.
        /// </summary>
        /// <value>The result list.</value>
        IList<object> ResultList { get; }
    }
}
