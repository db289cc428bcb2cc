namespace Facebook.Unity
{
    /// <summary>
    /// Http method.
    /// Used as part of a Graph Request to specify the HTTP Request Method.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// The GET method for HTTP Requests
        /// </summary>
        GET,

        /// <summary>
        /// The POST method for HTTP Requests
        /// </summary>
        POST,

        /// <summary>
        /// The DELETE method for HTTP Requests
        /// </summary>
        DELETE,
    }
}
