using System;

namespace ElneLio.ForAndroid
{
    /// <summary>
    /// Dates given as seconds since the Unix epoch (1970-01-01 00:00:00 UTC).
    /// </summary>
    public static class UnixEpochDate
    {
        public static DateTime FromUnixSeconds(uint seconds)
        {
            return DateTime.UnixEpoch.AddSeconds(seconds);
        }
    }
}
