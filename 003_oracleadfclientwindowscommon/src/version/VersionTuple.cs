/*
 * Splits a delimited version string into elements parsed by the subclass's ParseElement, and keeps
 * them in a list that is only set during construction. The two internal constructors feed the
 * private one with the '.' delimiter and, unless given, an unlimited element count. Ordering is
 * lexicographic by element, and a tuple that equals another's prefix but is longer sorts after it.
 * Equals and the operators reuse CompareTo, and the hash is computed once from the elements and
 * cached. The cache is valid because the elements never change after the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace oracle.adf.client.windows.common.version
{
    /// <summary>
    /// An ordered tuple based on a version string.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class VersionTuple<T> : IEquatable<VersionTuple<T>>, IComparable<VersionTuple<T>>
        where T : IComparable<T>
    {
        /// <summary>
        /// Set on the first GetHashCode call. It stays valid because Elements is assigned only in
        /// the constructor.
        /// </summary>
        private bool m_haveComputedHash = false;
                    
        /// <summary>
        /// Equal result from the comparison.
        /// </summary>
        private const int BothAreEqual = 0;

        /// <summary>
        /// This is before the other.
        /// </summary>
        private const int ThisIsBefore = -1;

        /// <summary>
        /// This is after the other.
        /// </summary>
        private const int ThisIsAfter = 1;

        /// <summary>
        /// Default for maximum number of allowable elements.
        /// </summary>
        private const int DefaultMaxElements = Int32.MaxValue;
    
        /// <summary>
        /// Default element delimiter
        /// </summary>
        private static readonly char[] DefaultDelimiters = ".".ToCharArray();

        /// <summary>
        /// This implementation must provide this method to parse its elements.
        /// ParseElements requires type-specific logic for parsing.
        /// </summary>
        /// <param name="rawElement">string representation of element</param>
        /// <returns>Parsed element (provided by the subclass).</returns>
        /// <exception cref="ArgumentException">of any type</exception>
        protected abstract T ParseElement(String rawElement);

        /// <summary>
        /// Create a tuple based on a delimited string (uses '.' by default).
        /// </summary>
        /// <param name="tupleString">tuple as a string separated by '.'</param>
        /// <exception cref="ArgumentException">if argument is null or empty</exception>
        /// <exception cref="ArgumentException">if too many elements in argument</exception>
        /// <exception cref="ArgumentException">if unable to parse all elements</exception>
        internal VersionTuple(String tupleString)
            : this(tupleString,
                   VersionTuple<T>.DefaultDelimiters,
                   VersionTuple<T>.DefaultMaxElements) { }

        /// <summary>
        /// Create a tuple based on a delimited string (uses '.' by default).
        /// </summary>
        /// <param name="tupleString">tuple as a string separated by '.'</param>
        /// <param name="maxElements">maximum allowable number of elements</param>
        /// <exception cref="ArgumentException">if argument is null or empty</exception>
        /// <exception cref="ArgumentException">if too many elements in argument</exception>
        /// <exception cref="ArgumentException">if unable to parse all elements</exception>
        internal VersionTuple(String tupleString,
                   int maxElements) : this(tupleString,
                            VersionTuple<T>.DefaultDelimiters,
                            maxElements) { }

        /// <_summary>
        /// Create a tuple based on a delimited string using specified
        /// delimiters.
        /// </_summary>
        /// <param name="tupleString">tuple as a string separated by 'delimiters'</param>
        /// <param name="delimiters">characters to use as delimiters.</param>
        /// <param name="maxElements">maximum allowable number of elements</param>
        /// <exception cref="ArgumentException">if argument is null or empty</exception>
        /// <exception cref="ArgumentException">if delimiters arg is null or empty</exception>
        /// <exception cref="ArgumentException">if argument represents more than maxElements (or empty)</exception>
        /// <exception cref="ArgumentException">if argument contains an element that cannot be parsed</exception>
        private VersionTuple(String tupleString,
                             char[] delimiters,
                             int maxElements)
        {
            // check arguments
            if (String.IsNullOrEmpty(tupleString))
            {
                // An empty string is rejected here. Split would otherwise hand ParseElement a
                // single empty element.
                throw new ArgumentException("argument cannot be null or empty",
                                            "tupleString");
            }

            if ((delimiters == null) || (delimiters.Length == 0))
            {
                throw new ArgumentException("argument cannot be null or empty",
                                            "delimiters");
            }

            // The default limit, Int32.MaxValue, makes the count check effectively unlimited.
            if (maxElements <= 0)
            {
                throw new ArgumentException("argument must be > 0: " + maxElements,
                                            "maxElements");
            }

            // store args
            this.MaxElements = maxElements;
            // MaxElements and Delimiters must be stored before CreateListFromString runs, because
            // it splits on Delimiters and checks against MaxElements.
            this.Delimiters = delimiters;

            // parse the tuple
            this.Elements = CreateListFromString(tupleString);
        }

        //
        // methods
        //

        /// <summary>
        /// Get an element by index.
        /// </summary>
        /// <param name="index">zero-based index into tuple</param>
        /// <returns>element based value at position</returns>
        /// <exception cref="ArgumentOutOfRangeException">if index is out of range</exception>
        internal T this[int index]
        {
            get
            {
                // Checked here so callers get an ArgumentOutOfRangeException that carries the
                // index, rather than the list's own exception.
                if ((index < 0) || (index >= this.Count))
                {
                    throw new ArgumentOutOfRangeException("index",
                                                          index,
                                                          "index is out of range for this instance");
                }

                return this.Elements[index];
            }
        }

        /// <summary>
        /// Number of parsed elements.
        /// </summary>
        /// <value>Zero on failure to parse, positive value otherwise</value>
        internal int Count
        {
            get
            {
                // The constructor throws on any parse failure, and Split of a non-empty string
                // yields at least one piece, so a constructed tuple always has Count of at least
                // 1.
                return this.Elements.Count;
            }
        }

        /// <summary>
        /// Get the value of the specified element.
        /// </summary>
        /// <param name="elementIndex">zero-based index into tuple</param>
        /// <returns>element value (UndefinedElement if absent)</returns>
        internal T GetElement(int elementIndex)
        {
            // Positions past the end yield UndefinedElement instead of throwing. For example,
            // GetElement(3) on "11.1" returns UndefinedElement. A negative index still passes this
            // test, so it reaches the indexer and throws.
            if (elementIndex < this.Count)
            {
                return this[elementIndex];
            }
            else
            {
                return this.UndefinedElement;
            }
        }

        /// <summary>
        /// String representation of the parsed tuple.
        /// </summary>
        /// <returns>string representation of the parsed tuple</returns>
        public override string ToString()
        {
            if (this.Count == 0)
            {
                return "<empty>";
            }

            StringBuilder sb = new StringBuilder();
            bool bFirstTime = true;
            // Joins with the first delimiter only, and uses each element's own ToString. As a
            // result "11.01.1" prints as "11.1.1" for integer tuples.
            char delimiter = this.Delimiters[0];

            foreach (var e in this.Elements)
            {
                if (!bFirstTime)
                {
                    sb.Append(delimiter);
                }
                sb.Append(e.ToString());
                bFirstTime = false;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Comparer do determine -1, 0, or 1.
        /// </summary>
        /// <param name="otherTuple">identically parsed tuple</param>
        /// <returns>zero if identical, -1 if before, 1 if after</returns>
        /// <exception cref="ArgumentNullException">if otherTuple is null</exception>
        public int CompareTo(VersionTuple<T> otherTuple)
        {
            // Null throws rather than sorting first. The == operator and Equals test for null
            // before they reach this method.
            if (otherTuple == null)
            {
                throw new ArgumentNullException("otherTuple");
            }

            int thisCount = this.Count;
            int otherCount = otherTuple.Count;

            int result = 0;

            // Walks this tuple's elements and stops at the first difference. For example, "11.2"
            // against "11.1.9" stops at index 1, where 2 compares after 1, and gives a positive
            // result.
            for (int index = 0; index < thisCount; index++)
            {
                if (index == otherCount)
                {
                    // we got past the last element of the other tuple - so this is after him
                    result = ThisIsAfter;
                    break;
                }

                // The result is the element type's own CompareTo value, so for some T it can be
                // any negative or positive number, not just -1 or 1. The check above guarantees
                // index < otherCount.
                result = this.Elements[index].CompareTo(otherTuple[index]);
                if (result != BothAreEqual)
                {
                    break; // break out of loop when we find the first non-equal element 
                }
            }

            // A shorter tuple that matches the other's prefix sorts first, so trailing zeros
            // count. For example, "11.1" is before "11.1.0", and the two are not equal.
            if (result == BothAreEqual &&                   // so far so good
                otherCount > thisCount)                     // but other has more elements
            {
                result = ThisIsBefore;                      // so this is before it 
            }

            return result;
        }

        /// <summary>
        /// Given a string representing a version info, parse it and create
        /// a list of version elements to store in this instance.
        /// <remarks>for example: convert a string represenation such as "12.23.x.3"
        ///          into an IntegerVersionTuple s.t. Count == 4
        ///          </remarks>
        /// </summary>
        /// <param name="tupleString">string representation</param>
        /// <returns>tuple elements</returns>
        /// <exception cref="ArgumentException">if no elements found</exception>
        /// <exception cref="ArgumentException">if more than defined elements found</exception>
        /// <exception cref="ArgumentException">if any element is not parsable</exception>
        private List<T> CreateListFromString(String tupleString)
        {
            List<T> elements = new List<T>();

            // Consecutive delimiters yield empty pieces that still go to ParseElement. For
            // example, "11..1" passes an empty string as the second element.
            String[] stringElements = tupleString.Split(this.Delimiters);

            long numElements = stringElements.LongLength;

            // Counts every piece before any parsing. For example, a six-piece string with a limit
            // of 5 throws without parsing anything.
            if (numElements > this.MaxElements)
            {
                throw new ArgumentException("too many elements: " + numElements
                                            + " in given tuple string: " + tupleString,
                                            "tupleString");
            }

            if (numElements == 0L)
            {
                throw new ArgumentException("no elements found in given tuple string: "
                                            + tupleString, "tupleString");
            }

            // go through and parse each element
            long elementCount = 0;
            foreach (var stringElement in stringElements)
            {
                if (++elementCount > this.MaxElements)
                {
                    throw new ArgumentException("number of elements in tuple string: "
                                                + tupleString
                                                + " exceeds maximum allowed: "
                                                + this.MaxElements);
                }

                // parse each element
                T elementValue = ParseElement(stringElement);
                elements.Add(elementValue); // add theparsed value to the list
            }

            return elements;
        }

        /// <summary>
        /// The value to use if an element is not found in a delimited string.
        /// This is here so other types can specify an appropriate value if necessary.
        /// </summary>
        /// <value>undefined type object</value>
        protected virtual T UndefinedElement
        {
            get
            {
                // For Int32 this is 0, which is why IntegerVersionTuple overrides it to tell a
                // missing position apart from a real zero.
                return default(T);
            }
        }

        /** using base object class semantics */
        public override bool Equals(object obj)
        {
            // Any subclass with the same T qualifies, so two different VersionTuple<int>
            // subclasses with the same elements compare equal.
            if ( IsNull( obj ) || ! ( obj is VersionTuple<T> ) )
            {
                return false;
            }
            return Equals( (VersionTuple<T>) obj );
        }

        /** use the same CompareTo logic to determine equality */
        public bool Equals( VersionTuple<T> otherTuple )
        {
            // check for null
            if( IsNull( otherTuple ) )
            {
                return false;
            }
            // check for reference equality
            if( Object.ReferenceEquals( this , otherTuple ) )
            {
                // The reference check skips the element-by-element walk.
                return true;
            }
            // check all elements
            return ( CompareTo( otherTuple ) == BothAreEqual );
        }

        /** .NET equality operator */
        public static bool operator ==( VersionTuple<T> tuple1 , VersionTuple<T> tuple2 )
        {
            // since tuple1 can be null, we have to check for null here
            if( IsNull( tuple1 ) )
            {
                // Two nulls are equal, and null against a tuple is not, without calling Equals on
                // a null reference.
                return IsNull( tuple2 );
            }
            // Equals handles a null tuple2 itself, so no second null check is needed here.
            return ( tuple1.Equals( tuple2 ) );
        }

        /** .NET inequality operator */
        public static bool operator !=( VersionTuple<T> tuple1 , VersionTuple<T> tuple2 )
        {
            // since tuple1 can be null, we have to check for null here
            if( IsNull( tuple1 ) )
            {
                return !IsNull( tuple2 );
            }
            return !( tuple1.Equals( tuple2 ) );
        }

        public override int GetHashCode()
        {
            if ( ! m_haveComputedHash )
            {
                // Use a prime-number-based hash calculation for this instance.
                //
                // NOTE: Important assumption is that this method will always be applied
                //       to elements of same type T (e.g. an IntegerVersionTuple)
                //
                int instanceHashValue = 17 * this.Count + 17;
                
                foreach (var e in this.Elements)
                {
                    instanceHashValue = (instanceHashValue * 29) + e.GetHashCode();
                }

                this.HashValue = instanceHashValue;
                m_haveComputedHash = true;
            }
            
            return this.HashValue;
        }

        /// <summary>
        /// Convenience method to check if this tuple is before another
        /// </summary>
        /// <param name="otherTuple"></param>
        /// <returns></returns>
        internal bool IsBefore(VersionTuple<T> otherTuple)
        {
            // Tests only the sign, so it works whatever magnitude the element comparison returns.
            return CompareTo(otherTuple) < 0;
        }

        /// <summary>
        /// Convenience method to check if this tuple is after another
        /// </summary>
        /// <param name="otherTuple"></param>
        /// <returns></returns>
        internal bool IsAfter(VersionTuple<T> otherTuple)
        {
            return CompareTo(otherTuple) > 0;
        }

        private static bool IsNull(object obj)
        {
            // ReferenceEquals is used because == is overloaded on this type and would call back
            // into these operators.
            return Object.ReferenceEquals( obj, null );
        }

        /// <summary>
        /// Assigned once, in the constructor. Both GetHashCode caching and the public comparisons
        /// depend on it never changing afterwards.
        /// </summary>
        private List<T> Elements { get; set; }
        private int MaxElements { get; set; }
        /// <summary>
        /// Used while parsing and again by ToString, which joins with the first delimiter.
        /// </summary>
        private char[] Delimiters { get; set; }
        
        /// <summary>
        /// Meaningful only once m_haveComputedHash is true.
        /// </summary>
        private int HashValue { get; set; }
   }
}
