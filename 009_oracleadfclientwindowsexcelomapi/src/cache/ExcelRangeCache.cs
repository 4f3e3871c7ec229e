/*
 * Works out the relative and absolute A1 addresses of a range and its areas wrapper on first read,
 * then keeps them for the life of this cache instance. Each address comes either from area strings
 * a caller stored in UnparsedAreas, which avoids an interop call, or from the interop range.
 */
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.cache
{
    /// <summary>
    ///   Cache for details of a worksheet range object
    /// </summary>
    internal sealed class ExcelRangeCache : ExcelInteropCache
    {
        private ExcelRangeAreas m_areas;
        private string m_address;
        private string m_absoluteAddress;

        internal ExcelRangeCache(ExcelRange owner) : base(owner) { }

        private ExcelRange Range
        {
            get { return Owner as ExcelRange; }
        }

        private Range InteropRange
        {
            get { return Range.InteropRange; }
        }

        #region Entity Unparsed Areas

        /// <summary>
        /// Must be set before Address or AbsoluteAddress is first read to have any effect, because
        /// an address that is already cached is never rebuilt from later changes here.
        /// </summary>
        internal string[] UnparsedAreas { get; set; }

        #endregion

        #region Address & Absolute Address

        internal string Address
        {
            get
            {
                if (m_address == null)
                {
                    if (UnparsedAreas != null)
                    {
                        m_address = ExcelRangeStringUtils.GetRangeString(false, UnparsedAreas, true);
                    }
                    else
                    {
                        // With both absolute flags false and External false, this gives a plain
                        // address such as A1:B2 with no sheet or workbook prefix.
                        m_address = InteropRange.get_Address(false, false, XlReferenceStyle.xlA1, false, System.Type.Missing);
                    }
                }

                return m_address;
            }
        }

        internal string AbsoluteAddress
        {
            get
            {
                if (m_absoluteAddress == null)
                {
                    if (UnparsedAreas != null)
                    {
                        m_absoluteAddress = ExcelRangeStringUtils.GetRangeString(true, UnparsedAreas, true);
                    }
                    else
                    {
                        // This is the same call with both absolute flags true, so the same range
                        // gives $A$1:$B$2.
                        m_absoluteAddress = InteropRange.get_Address(true, true, XlReferenceStyle.xlA1, false, System.Type.Missing);
                    }
                }

                return m_absoluteAddress;
            }
        }

        #endregion

        #region Range Areas

        internal ExcelRangeAreas RangeAreas
        {
            get
            {
                if (m_areas == null)
                {
                    m_areas = new ExcelRangeAreas(Range);
                }
                return m_areas;
            }

            // Lets a caller supply the areas object; setting null makes the next read build a new
            // one from the owning range.
            set { m_areas = value; }
        }

        #endregion
    }
}
