using System;
using System.Globalization;


using System.Numerics;

namespace oracle.adf.client.windows.common_internal.util
{
  /// <summary>NumberParseHelper defines a set of helper functions to parse certain common forms of arithmetic data. 
  /// It is expected that all ADFdi code will use the these parsing methods rather than calling e.g. Convert or Parse directly. 
  /// This will avoid a number of known problems with number IO within the .NET Framework that are partially related to behaviors of the Convert and Parse routines.:range*: 
  /// Convert is not a reliable round-trip
  /// The conversion routines in Convert use methods in Framework Helper methods that were not written to be used by Convert. Several of them contain bugs that produce results that differ from the equivalent methods Int32.ToString and Double.ToString.
  /// The majority of bugs relate to the formatting of numbers that are on the order of magnitude of 10-6.
  /// The bugs caused Convert.ToString(Double) and Double.ToString to produce different sets of resultant digits.
  /// They have different rounding behaviors, and Convert.ToString(Double) failed to round-trip in certain instances.
  /// Convert.ToString(single) also had problems. In the Framework 2.0, the Convert methods have been rewritten into a core helper method to ensure they rely on the same core methods.
  /// </summary>
  public static class NumberParseHelper
  {
    /// <summary>
    /// This static readonly member stores the common number style flags that should be used when parsing all ADFdi numbers.
    /// This takes into account valid currency symbols and thousands separators, and allows for number data contained inside parenthesis to be parsed.
    /// Note that this will stil always fail when attempting to parse a string that uses the leading sign negative symbol.
    /// </summary>
    private static readonly NumberStyles s_parseNumberStyles = NumberStyles.AllowParentheses | NumberStyles.AllowThousands |
                                                              NumberStyles.AllowCurrencySymbol;

    /// <summary>
    /// This static readonly member stores the complete number style flags that should be used when dealing with integers.
    /// This is basically s_parseNumberStyles along with the Integer flag.
    /// </summary>
    private static readonly NumberStyles s_parseIntegerStyles = NumberStyles.Integer | s_parseNumberStyles;

    /// <summary>
    /// This static readonly member stores the complete number style flags that should be used when dealing with floating point numbers.
    /// This is basically s_parseNumberStyles along with the Float flag.
    /// </summary>
    private static readonly NumberStyles s_parseFloatStyles = NumberStyles.Float | s_parseNumberStyles;

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="ParseDouble"]' />
    public static double ParseDouble(string s)
    {
      return Double.Parse(s,s_parseFloatStyles);
    }

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="TryParseDouble"]' />
    public static bool TryParseDouble(string s,out double result)
    {
      return Double.TryParse(s, s_parseFloatStyles, CultureInfo.CurrentCulture, out result);
    }

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="ParseLong"]' />
    public static long ParseLong(string s)
    {
      return Int64.Parse(s, s_parseIntegerStyles);
    }

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="TryParseLong"]' />
    public static bool TryParseLong(string s,out long result)
    {
      return Int64.TryParse(s, s_parseIntegerStyles, CultureInfo.CurrentCulture, out result);
    }

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="ParseBigInteger"]' />
    public static BigInteger ParseBigInteger(string s)
    {
      return BigInteger.Parse(s, s_parseIntegerStyles);
    }

    /// <include file='../doc/NumberParseHelper.xdoc' path='NumberParseHelper/members[@name="TryParseBigInteger"]' />
    public static bool TryParseBigInteger(string s,out BigInteger result)
    {
      return BigInteger.TryParse(s, s_parseIntegerStyles, CultureInfo.CurrentCulture, out result);
    }
  }
}
