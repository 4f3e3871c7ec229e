/*
 * Compares two values so that two nulls count as equal. It also converts a value to an int,
 * returning a fallback value when the conversion throws.
 */
using System;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// A class containing common utility methods.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Convenience method to test for nulls then use the equals method.
        /// </summary>
        public static bool AreNullOrEqual(object obj1, object obj2)
        {
            // Two nulls are equal, and a null first argument never equals a non-null second one.
            if (obj1 == null)
            {
                return obj2 == null;
            }

            // The first argument's Equals override decides. For example, a boxed int 1 against a
            // boxed long 1 is false.
            return obj1.Equals(obj2);
        }
        
        /// <summary>
        /// Convenience method to test for nulls and then do a string a compare using the
        /// specified CompareType.
        /// </summary>
        public static bool AreNullOrEqual(string obj1, string obj2, StringComparison comparisonType)
        {
            if (obj1 == null)
            {
                return obj2 == null;
            }
        
            // For example, "A" and "a" are equal under OrdinalIgnoreCase but not under Ordinal.
            return obj1.Equals(obj2, comparisonType);
        }

        /// <summary>
        /// Handles the exception if parsing value throws an exception and simple returns
        /// the default value
        /// </summary>
        /// <param name="value">The value to parse</param>
        /// <param name="defaultValue">The default value to return on a failure</param>
        /// <returns>Value parsed or defaultValue</returns>
        public static int SafeConvertToInt(object value, int defaultValue)
        {
            try
            {
                // Convert.ToInt32 returns 0 for null rather than throwing, so null gives 0, not
                // defaultValue. A double 3.7 rounds to 4. A string is parsed with the current
                // culture.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                // Catches every conversion failure, such as "abc" or an out-of-range number, and
                // returns the fallback.
                return defaultValue;
            }
        }        
    }
}
