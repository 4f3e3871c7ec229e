/*
 * Collects many small one-line cell spans under string keys and turns each key's spans into as few
 * rectangular A1 ranges as it can, then asks the worksheet for one combined range. The tracker's
 * RangeType decides whether a line is a row or a column, and the spans within a line run along the
 * other axis. AppendRange merges a span with the last span on its line when the two touch.
 * GetRange walks the lines in ascending order and stacks consecutive lines that each hold a single
 * identical span into one taller rectangle; lines with more than one span are emitted as they are.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.util
{
    /// <summary>
    /// A utility structure for tracking ranges on a sheet
    /// </summary>
    public class ExcelRangeTracker
    {
        /// <summary>
        /// information about a rectangular area defined between
        /// a range of types (type of row or column) with sub type
        /// (columns or rows in those rows or columns)
        /// </summary>
        private class ExcelRangeTrackerArea
        {
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="type">the line type or column type</param>
            /// <param name="typeStart">inclusive starting row or column</param>
            /// <param name="typeEnd">inclusive ending row or column</param>
            /// <param name="subTypeStart">inclusive starting column or row</param>
            /// <param name="subTypeEnd">inclusive ending column or row</param>
            /// <remarks>
            /// the coordinates specified by subtype follow the type according to
            /// the RangeType of this object
            /// </remarks>
            public ExcelRangeTrackerArea(RangeType type,
                int typeStart, int typeEnd, int subTypeStart, int subTypeEnd)
            {
                m_type = type;
                m_typeStart = typeStart;
                m_typeEnd = typeEnd;
                m_subTypeStart = subTypeStart;
                m_subTypeEnd = subTypeEnd;
            }

            /// <summary>
            /// create an A1 format range based on the specifications
            /// this object was created with
            /// </summary>
            public string RangeA1
            {
                get
                {
                    // Translates the type and subtype coordinates into rows and columns before
                    // building the string; a ByRow area with type 3..3 and subtype 2..5 passes
                    // rows 3 to 3 and columns 2 to 5.
                    return ExcelRangeStringUtils.GetRangeString(RowStart, ColumnStart, RowEnd, ColumnEnd);
                }
            }

            /// <summary>
            /// type specification for the range
            /// </summary>
            public RangeType Type
            {
                get
                {
                    return m_type;
                }
            }

            /// <summary>
            /// type start specifier
            /// </summary>
            public int TypeStart
            {
                get
                {
                    return m_typeStart;
                }
                internal set
                {
                    m_typeStart = value;
                }
            }

            /// <summary>
            /// type end specifier
            /// </summary>
            public int TypeEnd
            {
                get
                {
                    return m_typeEnd;
                }
                internal set
                {
                    m_typeEnd = value;
                }
            }

            /// <summary>
            /// subtype start specifier
            /// </summary>
            public int SubTypeStart
            {
                get
                {
                    return m_subTypeStart;
                }
                internal set
                {
                    m_subTypeStart = value;
                }
            }

            /// <summary>
            /// subtype end specifier
            /// </summary>
            public int SubTypeEnd
            {
                get
                {
                    return m_subTypeEnd;
                }
                internal set
                {
                    m_subTypeEnd = value;
                }
            }

            private int RowStart
            {
                get
                {
                    // For ByRow the type values are rows; for ByColumn the subtype values are.
                    return (m_type == RangeType.ByRow) ? m_typeStart : m_subTypeStart;
                }
            }

            private int RowEnd
            {
                get
                {
                    return (m_type == RangeType.ByRow) ? m_typeEnd : m_subTypeEnd;
                }
            }

            private int ColumnStart
            {
                get
                {
                    // Mirror of RowStart: for ByColumn the type values are columns, otherwise the
                    // subtype values are.
                    return (m_type == RangeType.ByColumn) ? m_typeStart : m_subTypeStart;
                }
            }

            private int ColumnEnd
            {
                get
                {
                    return (m_type == RangeType.ByColumn) ? m_typeEnd : m_subTypeEnd;
                }
            }

            private RangeType m_type;
            private int m_typeStart;
            private int m_typeEnd;
            private int m_subTypeStart;
            private int m_subTypeEnd;
        }

        /// <summary>
        /// information about a rectangular area defined between
        /// a range of types (type of row or column) with sub type
        /// (columns or rows in those rows or columns)
        /// </summary>
        public enum RangeType
        {
            /// <summary>
            /// values indicate columns (subtype then represents rows)
            /// </summary>
            ByColumn,
            /// <summary>
            /// values indicate rows (subtype then represents columns)
            /// </summary>
            ByRow
        }

        /// <summary>
        /// the type of ranges this tracker tracks
        /// </summary>
        private RangeType m_type;

        /// <summary>
        /// main data structures in which we keep our information
        /// </summary>
        /// <remarks>
        /// wish there was a better data structure here which sorted and kept uniques
        /// all at once
        /// </remarks>
        private Dictionary<string, SortedList<int, List<ExcelRangeTrackerArea>>> m_mapRanges =
            new Dictionary<string, SortedList<int, List<ExcelRangeTrackerArea>>>();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="type">the type of ranges this tracker tracks</param>
        public ExcelRangeTracker(RangeType type)
        {
            // Every area the tracker creates uses this type, so all spans under all keys share one
            // orientation.
            m_type = type;
        }

        /// <summary>
        /// get the keys for this tracker
        /// </summary>
        public string[] Keys
        {
            get
            {
                // Returns a copy of the keys, so callers can keep the array while more ranges are
                // added.
                string[] keys = new string[m_mapRanges.Count];
                m_mapRanges.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        /// <summary>
        /// add a range to the tracker
        /// </summary>
        /// <param name="key">the key under which to track this range (tables may pass in their table Id)</param>
        /// <param name="iType">the line number of the type (row or column) to which this range belongs
        /// (a specific row in the sheet or a specific column in the sheet, for example -- it all
        /// has to do with the type specified in the constructor</param>
        /// <param name="iSubTypeStart">the first "column" in this range (usually a column or a row, depends on the type)</param>
        /// <param name="iSubTypeEnd">the last "column" in this range (usually a column or a row, depends on the type)</param>
        public void AppendRange(string key, int iType, int iSubTypeStart, int iSubTypeEnd)
        {
            SortedList<int, List<ExcelRangeTrackerArea>> ranges;
            List<ExcelRangeTrackerArea> lines;
            // A new span always covers exactly one line, from iType to iType; only GetRange stacks
            // lines together.
            ExcelRangeTrackerArea range = new ExcelRangeTrackerArea(m_type, iType, iType, iSubTypeStart, iSubTypeEnd);

            // Three cases: an unknown key gets a new sorted list, a known key with a new line gets
            // a new one-span list, and an existing line goes through the merging overload.
            if (m_mapRanges.TryGetValue(key, out ranges))
            {
                if (ranges.TryGetValue(iType, out lines))
                {
                    // Tries to extend the last span on that line instead of adding a new span.
                    AppendRange(range, lines);
                }
                else
                {
                    lines = new List<ExcelRangeTrackerArea>();
                    lines.Add(range);
                    // The SortedList keeps lines ordered by number, which GetRange relies on to
                    // detect consecutive lines.
                    ranges[iType] = lines;
                }
            }
            else
            {
                ranges = new SortedList<int, List<ExcelRangeTrackerArea>>();
                lines = new List<ExcelRangeTrackerArea>();
                lines.Add(range);
                ranges[iType] = lines;
                m_mapRanges[key] = ranges;
            }
        }

        /// <summary>
        /// For a serie of ranges registerd under a specific key
        /// return an excel range object on a combined range with any
        /// compactable ranges compacted.
        /// </summary>
        /// <param name="key">the key for this set of ranges</param>
        /// <param name="sheet">the worsheet on which these range references are valid</param>
        /// <returns>the combined range, or null if nothing is registered under the key</returns>
        public ExcelRange GetRange(string key, ExcelWorksheet sheet)
        {
            SortedList<int, List<ExcelRangeTrackerArea>> lines;
            // An unknown key returns null without querying the sheet.
            if (!m_mapRanges.TryGetValue(key, out lines))
            {
                // no range
                return null;
            }

            // look for consecutive ranges
            ExcelRangeTrackerArea prevLine = null;
            List<string> vRanges = new List<string>();

            // Lines arrive in ascending order from the SortedList.
            foreach (List<ExcelRangeTrackerArea> line in lines.Values)
            {
                // A single-span line may be stacked onto the pending rectangle; CombineRanges
                // returns the new pending rectangle and emits the old one when the two cannot
                // merge.
                if (line.Count == 1)
                {
                    // append
                    prevLine = CombineRanges(prevLine, line[0], vRanges);
                }
                else
                {
                    // multiple ranges, commit existing one and append
                    // each of these or'ed all had different start columns
                    // so we just u them raw
                    if (prevLine != null)
                    {
                        // Resetting prevLine ends stacking, so a later single-span line starts a
                        // new rectangle instead of joining one from before this line.
                        vRanges.Add(prevLine.RangeA1);
                        prevLine = null;
                    }

                    foreach (var mrow in line)
                    {
                        vRanges.Add(mrow.RangeA1);
                    }
                }
            }

            // Emits the rectangle still pending after the last line.
            if (prevLine != null)
            {
                vRanges.Add(prevLine.RangeA1);
            }

            // All collected A1 strings go into one call; for example, rows 3 and 4 each holding
            // columns 2..5 give one string, and row 6 with the same columns gives another.
            return sheet.GetRange(vRanges);
        }

        /// <summary>
        /// utility to collect a range in one of an existing list of ranges for a 
        /// given key, if a collection allows for it.
        /// </summary>
        /// <param name="range">the range to collect</param>
        /// <param name="ranges">the existing list to collect the range into</param>
        /// <remarks>
        /// we only allow compaction after rows, for columns, this structure maintains
        /// the following per range on a key:
        /// 
        ///     start-row  end-row range:tyoe  range:subTypeStart - range:subtypeEnd
        ///         3         3           B         D               E
        ///         7         7           B         D               E
        ///        13        13           B         D               E
        ///
        /// We do this because in table sheets many parts of the table are on the
        /// same line.  We could've done a similar optimization for columns, but
        /// by doing it for rows, we seem to have gotten all the savings we need and
        /// ranges merged the other way are much easier to deal with by formatting in
        /// time.  This method would change to support columns as well if needed.
        /// If no existing lines exist a new one (by column) will be appropriately
        /// created.
        /// </remarks>
        private static void AppendRange(ExcelRangeTrackerArea range, List<ExcelRangeTrackerArea> ranges)
        {
            // An empty list simply takes the span.
            if (ranges.Count == 0)
            {
                ranges.Add(range);
                return;
            }

            ExcelRangeTrackerArea last = ranges[ranges.Count - 1];
            // Only the last span is considered, and only an exact touch merges: with a last span
            // of 2..4, a new 5..7 extends it to 2..7, while 6..7 or an overlapping 3..6 is added
            // as a separate span.
            if (last != null && last.SubTypeEnd + 1 == range.SubTypeStart)
            {
                // Changes the stored area in place, so the earlier span now covers both.
                last.SubTypeEnd = range.SubTypeEnd;
            }
            else
            {
                ranges.Add(range);
            }
        }

        private static ExcelRangeTrackerArea CombineRanges(ExcelRangeTrackerArea prev, 
            ExcelRangeTrackerArea range, List<string> ranges)
        {
            if (prev == null)
            {
                // No rectangle is pending yet, so this line starts one.
                return range;
            }

            // Stacks only when this line directly follows the pending rectangle's last line and
            // covers exactly the same subtype span; rows 3..4 over columns 2..5 plus row 5 over
            // 2..5 become rows 3..5, but row 6, or row 5 over 2..6, does not.
            if (prev.TypeEnd + 1 == range.TypeStart &&
                prev.SubTypeStart == range.SubTypeStart &&
                prev.SubTypeEnd == range.SubTypeEnd)
            {
                // A new area is built instead of changing prev, because prev may be an area stored
                // in the tracker, and changing it would alter what later GetRange calls see.
                prev = new ExcelRangeTrackerArea(
                    prev.Type, prev.TypeStart, range.TypeEnd, prev.SubTypeStart, prev.SubTypeEnd);
            }
            else
            {
                // The pending rectangle is complete, so it is emitted and this line becomes the
                // new pending one.
                ranges.Add(prev.RangeA1);
                prev = range;
            }
            return prev;
        }
    }
}
