namespace Garnodor
{
    /// <summary>
    /// Keys the analytics library writes itself; user properties and event parameters with these
    /// names are dropped.
    /// </summary>
    public static class AnalyticsReservedFields
    {
        public const string Type = "type";
        public const string Time = "time";
        public const string SessionId = "sid";
        public const string AppId = "app_id";
        public const string Version = "version";
        public const string Os = "os";
        public const string OsVersion = "os_version";
        public const string Udid = "udid";
    }
}
