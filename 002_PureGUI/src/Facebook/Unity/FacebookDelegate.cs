namespace Facebook.Unity
{
    /// <summary>
    /// Facebook delegate.
    /// </summary>
    /// <param name="result">Result.</param>
    /// <typeparam name="T">Type of result.</typeparam>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
