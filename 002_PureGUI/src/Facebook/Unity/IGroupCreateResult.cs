namespace Facebook.Unity
{
    /// <summary>
    /// Group create result.
    /// </summary>
    public interface IGroupCreateResult : IResult
    {
        /// <summary>
        /// Gets the group ID.  This ID will only be populated if it is a non-cancelled and non-error result
        /// </summary>
        /// <value>The group ID.</value>
        string GroupId { get; }
    }
}
