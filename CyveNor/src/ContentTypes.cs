namespace CyveNor
{
    /// <summary>
    /// Standard content types
    /// </summary>
    public static class ContentTypes
    {
        /// <summary>
        /// Content for JSON (use Windows 8 data contract serializer please).
        /// </summary>
        public static string JSON = "application/json";

        /// <summary>
        /// UTF8 Unicode format.
        /// </summary>
        public static string UTF8 = "text/xml; charset=utf-8";

        /// <summary>
        /// XML format.
        /// </summary>
        public static string XML = "text/xml, application/xml";
    }
}
