/*
 * Internal result type that adds a callback ID to the public IResult.
 */
namespace Facebook.Unity
{
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }
}
