using System;
using System.Globalization;
using System.Reflection;

namespace RssPopper.Engine
{
    /// <summary>
    /// This version may be used for a fixed number of days after it was built.
    /// </summary>
    public class VersionExpired
    {
        private const int VERSION_VALID_DAYS = 90;

        /// <summary>
        /// True once VERSION_VALID_DAYS have passed since the build date stamped into this
        /// assembly; an assembly without the stamp counts as expired.
        /// </summary>
        public static bool IsVersionExpired()
        {
            foreach (AssemblyMetadataAttribute attribute in typeof(VersionExpired).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
            {
                if (attribute.Key == "BuildDate")
                {
                    DateTime buildDate = DateTime.ParseExact(attribute.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return DateTime.UtcNow > buildDate.AddDays(VERSION_VALID_DAYS);
                }
            }
            return true;
        }
    }
}
