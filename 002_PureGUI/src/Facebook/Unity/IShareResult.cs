namespace Facebook.Unity
{
    /// <summary>
    /// Share result interface.
    /// </summary>
    public interface IShareResult : IResult
    {
        /// <summary>
        /// Gets the post ID if succeeded.
        /// </summary>
        /// <value>The post ID.</value>
        string PostId { get; }
    }
}
