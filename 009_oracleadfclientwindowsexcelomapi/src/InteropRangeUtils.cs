/*
 * Range helpers over the Excel interop object model: a DEBUG-only text dump of a range, an overlap
 * test, a cell count that survives the interop overflow on very large ranges, and two Union
 * overloads that merge any number of ranges. Intersect and the dump both count cells through
 * GetRangeCellCount. Both Union overloads drive the application-level Union, which takes exactly
 * 30 positional arguments. They feed it ranges in batches and carry each partial result into the
 * next batch. All application-level calls go through ExcelApplication.Instance.InteropApplication.
 */
using System;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class InteropRangeUtils
    {
        /// <summary>
        /// Because of Conditional("DEBUG"), the compiler removes every call to this overload from
        /// builds without the DEBUG symbol, so the ref argument then keeps whatever the caller put
        /// in it; the internal overload below is removed the same way.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void GetRangeDiagnostics(string context, ExcelRange range, ref string diagnostics)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal static void GetRangeDiagnostics(Microsoft.Office.Interop.Excel.Range range, ref string diagnostics)
        {
        }

        /// <summary>
        /// Creates a string with useful range debug information and assigns it to diagnostics parameter..
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void GetRangeDiagnostics(string context, Microsoft.Office.Interop.Excel.Range range, ref string diagnostics)
        {
            // Lines are gathered here and copied into diagnostics only at the end; a null context
            // adds no header line, and a null range adds a single marker line instead of the range
            // details.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (context != null)
            {
                sb.AppendLine(context);
            }

            if (range == null)
            {
                sb.AppendLine("range is null");
            }
            else
            {
                try
                {
                    // Count returns the total number of cells in the range
                    sb.AppendLine("Count: " + GetRangeCellCount(range));

                    // Areas is the number of individual ranges that make up this range. For 
                    // example, A1:B2,C3:D4 would have 2 separate areas.
                    sb.AppendLine("Areas.Count: " + range.Areas.Count);

                    // Address returns the standard A1 style address of the range
                    sb.AppendLine("Address: " + range.get_Address(false, false,
                                                                  Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1,
                                               System.Type.Missing, System.Type.Missing));

                    // Worksheet returns the worksheet on which the range is defined
                    sb.AppendLine("Worksheet: Name=" + range.Worksheet.Name +
                                               ", CodeName=" + range.Worksheet.CodeName);

                    // Iterates each individual range.
                    // For the A1:B2,C3:D4 example, a range would be returned for both
                    // A1:B2 and C3:D4 respectively.
                    foreach (Microsoft.Office.Interop.Excel.Range rangePart in range.Areas)
                    {
                        // Cell 1 corresponds to upper-left corner
                        // Cell 2 corresponds to lower-right corner
                        Microsoft.Office.Interop.Excel.Range ulCell = rangePart.get_Item(1, 1);

                        sb.AppendLine("Area info: ");

                        // Get address
                        sb.AppendLine("  Address: " + rangePart.get_Address(
                                                      false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1,
                                                      System.Type.Missing, System.Type.Missing));

                        int rows = rangePart.Rows.Count;
                        int columns = rangePart.Columns.Count;

                        sb.AppendLine("  # Columns: " + columns);
                        sb.AppendLine("  # Rows: " + rows);

                        sb.AppendLine("  Upper-left corner: ");

                        // Check if range is larger than a single cell
                        if ((rows > 1) || (columns > 1))
                        {
                            // Get lower-right corner
                            Microsoft.Office.Interop.Excel.Range lrCell = rangePart.get_Item(rows, columns);
                            sb.AppendLine("  Lower-right corner: ");
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // The full exception text becomes part of the dump instead of propagating, so
                    // the lines gathered before the failure are still returned and the helper does
                    // not throw from these property reads.
                    sb.AppendLine(e.ToString());
                }
            }
            diagnostics = sb.ToString();
        }

        /// <summary>
        /// Returns true only when the two ranges share at least one cell; a null result, a
        /// COMException or a zero count all end as false, while exceptions other than COMException
        /// propagate.
        /// </summary>
        internal static bool Intersect(Microsoft.Office.Interop.Excel.Range rangeA, Microsoft.Office.Interop.Excel.Range rangeB)
        {
            long count = 0;
            // Excel.Application.Intersect docs: http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.application.intersect.aspx
            try
            {
                object missing = System.Type.Missing;

                // The _Application signature of Intersect requires all 30 positions, so every
                // position after the two ranges is filled with Type.Missing.
                Microsoft.Office.Interop.Excel.Range intersectRange = ((Microsoft.Office.Interop.Excel._Application)ExcelApplication.Instance.InteropApplication).Intersect(rangeA, rangeB,
                    missing, // Arg3
                    missing, // Arg4
                    missing, // Arg5
                    missing, // Arg6
                    missing, // Arg7
                    missing, // Arg8
                    missing, // Arg9
                    missing, // Arg10
                    missing, // Arg11
                    missing, // Arg12
                    missing, // Arg13
                    missing, // Arg14
                    missing, // Arg15
                    missing, // Arg16
                    missing, // Arg17
                    missing, // Arg18
                    missing, // Arg19
                    missing, // Arg20
                    missing, // Arg21
                    missing, // Arg22
                    missing, // Arg23
                    missing, // Arg24
                    missing, // Arg25
                    missing, // Arg26
                    missing, // Arg27
                    missing, // Arg28
                    missing, // Arg29
                    missing // Arg30
                    );

                // No overlap comes back as null rather than an empty range, so counting happens
                // only when a range exists; counting through GetRangeCellCount keeps a very large
                // overlap from raising the Count overflow.
                if (intersectRange != null)
                {
                    count = GetRangeCellCount(intersectRange);
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Only COM failures are swallowed here; they are logged at verbose level and count
                // as no intersection.
                Logger.CommonLogger.LogVerbose(e, "unexpected failure while executing Excel.Application.Intersect");
            }

            return count > 0;
        }
        
        /// <summary>
        /// Returns the total number of cells as a long. It reads Count first, and only when that
        /// raises the interop overflow error does it compute the size itself: rows times columns
        /// for a single area, or the sum over areas otherwise. A null range throws
        /// ArgumentNullException.
        /// </summary>
        internal static long GetRangeCellCount(Microsoft.Office.Interop.Excel.Range excelRange)
        {
            if (excelRange == null)
            {
                throw new System.ArgumentNullException("excelRange");
            }

            try
            {
                // fast path
                return excelRange.Count;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Workaround: In interop scenario (Excel 2007), Count returns Int32, not Double
                // System.Runtime.InteropServices.COMException: Overflow (Exception from HRESULT: 0x8002000A)
                const int cE_OVERFLOW = unchecked((int)0x8002000A);
                // Only the overflow error takes the fallback; throw; rethrows every other COM
                // error with its stack intact.
                if (e.ErrorCode != cE_OVERFLOW)
                {
                    throw;
                }

                if (excelRange.Areas.Count == 1)
                {
                    // The cast to long comes before the multiply so the product is not computed in
                    // Int32: an area of 1,048,576 rows by 16,384 columns gives 17,179,869,184
                    // cells, which would wrap in Int32.
                    return ((long)excelRange.Rows.Count) * excelRange.Columns.Count;
                }
                else
                {
                    long total = 0;
                    foreach (Microsoft.Office.Interop.Excel.Range area in excelRange.Areas)
                    {
                        // Each area is counted by a recursive call that tries Count first and
                        // falls back to rows times columns for that one area; for A1:B2,C3:D4 this
                        // gives 4 + 4 = 8.
                        total += GetRangeCellCount(area);
                    }
                    return total;
                }
            }
        }
        
        /// <summary>
        /// Workaround to specify up to 30 arguments to Excel.Union()
        /// </summary>
        internal static Microsoft.Office.Interop.Excel.Range Union(
            Microsoft.Office.Interop.Excel.Worksheet sheet,
            System.Collections.Generic.List<string> listRanges)
        {
            // The parameter is replaced by the list that ExcelRangeStringUtils.CombineRangeStrings
            // returns, so every later count and index refers to that list rather than to the
            // caller's.
            listRanges = ExcelRangeStringUtils.CombineRangeStrings(listRanges);
            int size = listRanges.Count;
            if (size == 1)
            {
                return sheet.get_Range(listRanges[0], System.Type.Missing);
            }

            Microsoft.Office.Interop.Excel.Application application = ExcelApplication.Instance.InteropApplication;

            // Workaround to specify up to 30 arguments to Excel.Union()
            object[] rangeArgs = new object[30]; // must always be 30, Excel 2010 has breaking change for this interop method
            // of which the first two must be Excel.Range instances.

            const int MAX_RANGE_ARGS = 30;
            // UnionedRanges holds the union of all batches so far and is null only on the first
            // pass; rangeToUnionWith holds the result of the current Union call.
            Microsoft.Office.Interop.Excel.Range UnionedRanges = null;
            Microsoft.Office.Interop.Excel.Range rangeToUnionWith = null;
            int currentRangeIndex = 0;

            // Each pass makes one Union call. The first pass takes up to 30 ranges, and every
            // later pass puts the previous union in slot 0 and up to 29 new ranges after it. With
            // 65 addresses, pass one covers indexes 0 to 29, pass two the union plus 30 to 58, and
            // pass three the union plus 59 to 64.
            for (;;)
            {
                // Fill in the arguments we'll pass to Excel.Union()
                int nCurrentArg = 0;

                if (null != UnionedRanges)
                {
                    rangeArgs[nCurrentArg++] = UnionedRanges;
                }

                for (; nCurrentArg < MAX_RANGE_ARGS && currentRangeIndex < size; nCurrentArg++)
                {
                    rangeArgs[nCurrentArg] = sheet.get_Range(listRanges[currentRangeIndex++], System.Type.Missing);
                }

                // The rest of the Excel.Union() arguments must be passed Type.Missing
                for (; nCurrentArg < MAX_RANGE_ARGS; nCurrentArg++)
                {
                    // Every slot is rewritten on each pass, so a range from an earlier batch left
                    // in rangeArgs is never passed again on its own.
                    rangeArgs[nCurrentArg] = System.Type.Missing;
                }

                // The first two positions are typed Range in the interop signature, hence the as
                // casts. A later pass happens only when at least one address remains, so on those
                // passes slot 1 always holds a Range.
                rangeToUnionWith = ((Microsoft.Office.Interop.Excel._Application)application).Union(
                                            rangeArgs[ 0] as Microsoft.Office.Interop.Excel.Range,
                                            rangeArgs[ 1] as Microsoft.Office.Interop.Excel.Range,
                                            rangeArgs[ 2],  rangeArgs[ 3],  rangeArgs[ 4], rangeArgs[ 5],  rangeArgs[ 6],  rangeArgs[ 7],
                                            rangeArgs[ 8],  rangeArgs[ 9],  rangeArgs[10], rangeArgs[11],  rangeArgs[12],  rangeArgs[13],
                                            rangeArgs[14],  rangeArgs[15],  rangeArgs[16], rangeArgs[17],  rangeArgs[18],  rangeArgs[19],
                                            rangeArgs[20],  rangeArgs[21],  rangeArgs[22], rangeArgs[23],  rangeArgs[24],  rangeArgs[25],
                                            rangeArgs[26],  rangeArgs[27],  rangeArgs[28], rangeArgs[29]);

                // The loop stops right after the call that consumed the last input, so
                // rangeToUnionWith then holds the complete union.
                if (currentRangeIndex >= size)
                {
                    break;
                }
                else
                {
                    UnionedRanges = rangeToUnionWith;
                    rangeToUnionWith = null;
                    // Loop to process the next MAX_RANGE_ARGS Excel ranges
                }
            }

            return rangeToUnionWith;
        }

        /// <summary>
        /// Workaround to specify up to 30 arguments to Excel.Union()
        /// </summary>
        internal static ExcelRange Union( System.Collections.Generic.List<ExcelRange>  listRanges )
        {
            // Same batching as the string overload, but the inputs are already ExcelRange
            // wrappers: nothing is combined or looked up on a sheet, and a single element is
            // returned as the same wrapper instance.
            int size = listRanges.Count;
            if (size == 1)
            {
                return listRanges[0];
            }
            
            // Workaround to specify up to 30 arguments to Excel.Union()
            object[] rangeArgs = new object[30]; // must always be 30, Excel 2010 has breaking change for this interop method
                                          // of which the first two must be Excel.Range instances.

            Microsoft.Office.Interop.Excel.Range UnionedRanges = null;
            Microsoft.Office.Interop.Excel.Range rangeToUnionWith = null;
            int currentRangeIndex = 0;

            for (; ; )
            {
                // Fill in the arguments we'll pass to Excel.Union()
                int nCurrentArg = 0;

                if (null != UnionedRanges)
                {                   
                    rangeArgs[nCurrentArg++] = UnionedRanges;
                }

                for (; nCurrentArg < 30 && currentRangeIndex < size; nCurrentArg++)
                {
                    rangeArgs[nCurrentArg] = listRanges[currentRangeIndex++].InteropRange;
                    // Do not Call ReferenceInteropRangeStrict( )!! because this method is used also for aggregateDisallowed ranges!!
                }

                // The rest of the Excel.Union() arguments must be passed Type.Missing
                for (; nCurrentArg < 30; nCurrentArg++)
                {
                    rangeArgs[nCurrentArg] = System.Type.Missing;
                }

                rangeToUnionWith = ((Microsoft.Office.Interop.Excel._Application)ExcelApplication.Instance.InteropApplication).Union(
                                            rangeArgs[0] as Microsoft.Office.Interop.Excel.Range,
                                            rangeArgs[1] as Microsoft.Office.Interop.Excel.Range,
                                            rangeArgs[2], rangeArgs[3], rangeArgs[4], rangeArgs[5], rangeArgs[6], rangeArgs[7],
                                            rangeArgs[8], rangeArgs[9], rangeArgs[10], rangeArgs[11], rangeArgs[12], rangeArgs[13],
                                            rangeArgs[14], rangeArgs[15], rangeArgs[16], rangeArgs[17], rangeArgs[18], rangeArgs[19],
                                            rangeArgs[20], rangeArgs[21], rangeArgs[22], rangeArgs[23], rangeArgs[24], rangeArgs[25],
                                            rangeArgs[26], rangeArgs[27], rangeArgs[28], rangeArgs[29]);

                if (currentRangeIndex >= size)
                {
                    break;
                }
                else
                {
                    UnionedRanges = rangeToUnionWith;
                    rangeToUnionWith = null;
                    // Loop to process the next 30 Excel ranges
                }
            }

            // Only the final union is wrapped in a new ExcelRange; intermediate unions stay raw
            // interop ranges.
            return new ExcelRange(rangeToUnionWith);
        }
    }
}
