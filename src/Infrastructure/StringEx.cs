using System;

namespace AmpMonitor.Infrastructure
{
    public static class StringEx
    {
        /// <summary>
        /// Returns the value unchanged, or throws when it is null or empty.
        /// </summary>
        public static string Check(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("The value cannot be null or empty.");
            }
            return value;
        }

        /// <summary>
        ///     Returns the int value from the string.  If it can't be converted, a -1 is returned
        /// </summary>
        public static int ToInt(this string s)
        {
            int retVal;
            if (int.TryParse(s, out retVal))
                return retVal;
            return -1;
        }

        /// <summary>
        ///     Returns the ulong value from the string.  If it can't be converted, a 0 is returned
        /// </summary>
        public static ulong ToULong(this string s)
        {
            ulong retVal;
            if (ulong.TryParse(s, out retVal))
                return retVal;
            return 0;
        }
    }
}
