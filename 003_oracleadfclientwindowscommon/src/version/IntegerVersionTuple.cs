/*
 * Parses each version element as a non-negative Int32, and reports every parse failure as an
 * ArgumentException so that callers catch one type. Missing positions read as -1, so they stay
 * distinct from an explicit 0.
 */
using System;

namespace oracle.adf.client.windows.common.version
{
    /// <summary>
    /// An Integer Tuple based on a version string.
    /// </summary>
    public abstract class IntegerVersionTuple : VersionTuple<Int32>
    {
        /// <summary>
        /// Returned for positions past the end of the tuple, so "11.1" reads -1 at index 2, not 0.
        /// </summary>
        protected const Int32 UndefinedElementValue = -1;

        internal IntegerVersionTuple(string versionString) : base(versionString) {}

        internal IntegerVersionTuple(string versionString, int maxElements) : base(versionString, maxElements) {}

        protected override Int32 ParseElement(String rawElement)
        {
            try
            {
                // Int32.Parse follows the current culture and its default integer style, which
                // allows surrounding whitespace and a sign. Overflow and malformed text throw
                // here.
                Int32 element = Int32.Parse(rawElement);
                // A negative value is rejected with ArgumentOutOfRangeException, which derives
                // from ArgumentException and so passes through the first catch unchanged.
                if (element < 0)
                {
                    throw new ArgumentOutOfRangeException("element",
                                                          "element (" + element +
                                                          ") cannot be < 0");
                }

                return element;
            }
            catch (ArgumentException) { throw; }
            catch (Exception e)
            {
                // FormatException and OverflowException are wrapped as ArgumentException, keeping
                // the original as the inner exception.
                throw new ArgumentException(e.Message, e);
            }
        }

        protected override Int32 UndefinedElement { get { return UndefinedElementValue; } }
    }
}
