namespace CyveNor
{
    /// <summary>
    /// The possible HTTP methods to be used with a request.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Only GET skips the request body step in HttpHelper.Request.
        /// </summary>
        GET,
        POST,
        PUT,
        DELETE
    }
}
