/*
 * Range helpers over the Excel interop model. They cover cell counting that survives Excel's
 * overflow error and a boolean intersection test. Two batched unions take either A1 strings on one
 * sheet or ExcelRange wrappers, and A1 parsing has one retry. DEBUG-only range diagnostics
 * complete the set. The union methods pass at most 30 arguments to Application.Union per call and
 * carry each partial result into the next call; Intersect and the diagnostics both count cells
 * through GetRangeCellCount. All interop calls go through
 * ExcelApplication.Instance.InteropApplication.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using JetBrains.Annotations;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class InteropRangeUtils
    {
        /// <summary>
        /// Application.Union and Application.Intersect both take exactly 30 parameters, so the
        /// argument buffer is sized to match.
        /// </summary>
        private const int UnionArgCount = 30;
        /// <summary>
        /// HRESULT values compared with COMException.ErrorCode: the first triggers manual counting
        /// in GetRangeCellCount, the second triggers the retry with unconverted text in
        /// GetRangeFromA1String.
        /// </summary>
        private const int ValueTooLargeErrorCode = -2147352566;
        private const int BadFormulaErrorCode = -2146827284;

#pragma warning disable CA1801, IDE0060
        /// <summary>
        /// If this assembly was built as DEBUG or the ignored <see cref="Logger"/> is in DebugMode, this method will
        /// return a non-empty string for <paramref name="diagnostics"/>.In release builds, <paramref name="diagnostics"/>
        /// will always be null and the method call will have no impact, even if the Logger is reinitialized with
        /// DebugMode-false.
        /// </summary>
        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        public static void GetRangeDiagnostics([CanBeNull]string context, [NotNull]ExcelRange range, 
            [NotNull] ref string diagnostics)
        {
            // Unwraps the interop range and delegates through the internal overload, which
            // supplies a null context to the private one.
            GetRangeDiagnostics(range.InteropRange, ref diagnostics);
        }
#pragma warning restore CA1801

        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        internal static void GetRangeDiagnostics([NotNull]Range range, [NotNull] ref string diagnostics)
        {
            GetRangeDiagnostics(null, range, ref diagnostics);
        }

        /// <summary>
        /// If this assembly was built as DEBUG or the ignored <see cref="Logger"/> is in DebugMode, this method will
        /// return a non-empty string for <paramref name="diagnostics"/>.In release builds, <paramref name="diagnostics"/>
        /// will always be null and the method call will have no impact, even if the Logger is reinitialized with
        /// DebugMode-false.
        /// </summary>
        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        private static void GetRangeDiagnostics([CanBeNull]string context, [CanBeNull]Range range, 
            [CanBeNull] ref string diagnostics)
        {
            // Sections are appended in a fixed order: optional context, cell count, area count,
            // relative A1 address, worksheet name and code name, then one block per area.
            StringBuilder debugInfoBuilder = new StringBuilder();

            if (context != null)
            {
                debugInfoBuilder.AppendLine(context);
            }

            if (range == null)
            {
                debugInfoBuilder.AppendLine("range is null");
            }
            else
            {
                // Any exception while reading the range is appended as text instead of thrown, so
                // a failing COM read still yields a diagnostics string.
                try
                {
                    debugInfoBuilder.AppendLine("Count: " + GetRangeCellCount(range));
                    debugInfoBuilder.AppendLine("Areas.Count: " + range.Areas.Count);

                    debugInfoBuilder.AppendLine("Address: " + range.get_Address(false, false, XlReferenceStyle.xlA1,
                            false, Type.Missing));
                    debugInfoBuilder.AppendLine(
                        $"Worksheet: Name={range.Worksheet.Name}, CodeName={range.Worksheet.CodeName}");

                    foreach (Range rangeArea in range.Areas)
                    {
                        object upperLeft = rangeArea[1, 1];
                        debugInfoBuilder.AppendLine("Area info: ");

                        debugInfoBuilder.AppendLine("  Address: " + rangeArea.get_Address(false, false, XlReferenceStyle.xlA1,
                                false, Type.Missing));
                        int rows = rangeArea.Rows.Count;
                        int cols = rangeArea.Columns.Count;

                        debugInfoBuilder.AppendLine("  # Columns: " + cols);
                        debugInfoBuilder.AppendLine("  # Rows: " + rows);
                        debugInfoBuilder.AppendLine("  Upper-left corner: ");
                        // A single-cell area has no separate lower-right corner, so that entry
                        // appears only for areas with more than one row or column.
                        if (rows > 1 || cols > 1)
                        {
                            object lowerRight = rangeArea.Cells[rows, cols];
                            debugInfoBuilder.AppendLine("  Lower-right corner: ");
                        }
                    }
                }
                catch (Exception e)
                {
                    debugInfoBuilder.AppendLine(e.ToString());
                }
            }

            diagnostics = debugInfoBuilder.ToString();
        }

        /// <summary>
        /// return false if no intersection is detected; false indiate the rangeA/rangeB is null or the intersection is nothing
        /// </summary>
        [ContractAnnotation("rangeA: null => false; rangeB: null => false")]
        internal static bool Intersect([CanBeNull] Range rangeA, [CanBeNull] Range rangeB)
        {
            // The count stays 0 when Intersect returns null for disjoint ranges or throws a
            // COMException, so both cases yield false; other exception types propagate.
            long count = 0;
            Object omitArg = Type.Missing;
            try
            {
                // Intersect takes two required ranges plus 28 optional ones; Type.Missing marks
                // each unused slot.
                Range intersect = ExcelApplication.Instance.InteropApplication.Intersect(rangeA, rangeB,
                    omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg,
                    omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg, omitArg,
                    omitArg, omitArg, omitArg, omitArg, omitArg, omitArg);
                if (intersect != null)
                {
                    count = GetRangeCellCount(intersect);
                }
            }
            catch (COMException e)
            {
                Logger.CommonLogger.LogVerbose(e, "unexpected failure while executing Excel.Application.Intersect");
            }

            return count > 0;
        }

        internal static long GetRangeCellCount([NotNull]Range excelRange)
        {
            if (excelRange == null)
            {
                throw new ArgumentNullException(nameof(excelRange));
            }

            // Range.Count is an int, and Excel fails it on very large ranges; the catch handles
            // only that error code and rethrows anything else.
            try
            {
                return excelRange.Count;
            }
            catch (COMException ce)
            {
                //sometimes Xl will throw an exception if the count is too big, in which case we need to do the counting
                //  ourselves
                if (ce.ErrorCode != ValueTooLargeErrorCode)
                {
                    throw;
                }

                if (excelRange.Areas.Count == 1)
                {
                    // Rows and columns are multiplied as long so the product cannot overflow: a
                    // full sheet of 1,048,576 rows by 16,384 columns gives 17,179,869,184 cells,
                    // far beyond int.MaxValue.
                    return excelRange.Rows.Count * ((long)(excelRange.Columns.Count));
                }

                long total = 0;
                // Each area of a multi-area range is counted by a recursive call, so an area that
                // is itself too large falls into the single-area branch above.
                foreach (Range childRange in excelRange.Areas)
                {
                    total += GetRangeCellCount(childRange);
                }

                return total;
            }
        }

        // This union is necessary in place of the excelObjectHeap one because this one gives us the opportunity
        // to do the excel App.Union fix-up before trying to access an interop object in the heap
        internal static Range Union([NotNull]Worksheet sheet, [NotNull]System.Collections.Generic.List<string> listRanges)
        {
            //Combine all the single-cell strings before attempting to Union them
            listRanges = ExcelRangeStringUtils.CombineRangeStrings(listRanges);

            //Check if we've whittled it down to only 1 range
            int numRanges = listRanges.Count;
            // The strings are first merged by CombineRangeStrings; if only one string remains, it
            // is parsed directly and Union is not called.
            if (numRanges == 1)
            {
                return GetRangeFromA1String(sheet, listRanges[0]);
            }

            Application app = ExcelApplication.Instance.InteropApplication;
            // args is reused across passes; every slot not filled with a range in a pass is reset
            // to Type.Missing, so nothing left over from the previous pass reaches Union.
            object[] args = new object[UnionArgCount];
            Range ret = null;
            Range prevRet = null;
            int i = 0;
            while (true)
            {
                int j = 0;
                // After the first pass, slot 0 carries the union so far, leaving 29 slots for new
                // ranges. Example with 70 ranges: pass one unions ranges 0-29, pass two unions
                // that result with 30-58, pass three with 59-69 plus 18 Type.Missing slots, and
                // the loop stops because i reached 70.
                if (prevRet != null)
                {
                    args[j++] = prevRet;
                }

                // convert to a range - because unlike a really old issue, we don't have to do special shenanigans
                // when unioning the string values.
                for (; j < UnionArgCount && i < numRanges; ++i)
                {
                    args[j] = GetRangeFromA1String(sheet, listRanges[i]);
                    ++j;
                }

                // Union takes Type.Missing (not null) for trailing arguments
                for (; j < UnionArgCount; ++j)
                {
                    args[j] = Type.Missing;
                }

                // The first two Union parameters are typed Range, hence the casts; the remaining
                // 28 take either a Range or Type.Missing.
                ret = app.Union(args[0] as Range, args[1] as Range,
                    args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9],
                    args[10], args[11], args[12], args[13], args[14], args[15], args[16], args[17], args[18], args[19],
                    args[20], args[21], args[22], args[23], args[24], args[25], args[26], args[27], args[28], args[29]
                );

                //If this was our last iteration, stop
                if (i >= numRanges)
                {
                    break;
                }

                // store the ranges that 'earned' their own argument position so we can union the other early
                // ranges without re-unioning these arguments, an observed 40X performance improvement for the data 
                // set we tested with. Today we can avoid interop, but the union operator returning null bug in XL2007
                // make that a tricky change.
                prevRet = ret;
                // release the prior union's interop for GC.
                ret = null;
            }
            
            return ret;
        }

        /// <summary>
        /// Perform a union of the ranges as a series of pairwise unions
        /// </summary>
        /// <param name="listRanges">The ranges to union</param>
        /// <returns>The singular union range</returns>
        internal static ExcelRange Union(System.Collections.Generic.List<ExcelRange> listRanges)
        {
            //Check if we've whittled it down to only 1 range
            int numRanges = listRanges.Count;
            // A single wrapper is returned as the same instance; otherwise the result is a new
            // ExcelRange around the final interop union.
            if (numRanges == 1)
            {
                return listRanges[0];
            }

            object[] args = new object[UnionArgCount];
            Range ret = null;
            Range prevRet = null;
            int i = 0;
            while (true)
            {
                int j = 0;
                if (prevRet != null)
                {
                    args[j++] = prevRet;
                }

                // convert to a range - because unlike a really old issue, we don't have to do special shenanigans
                // when unioning the string values.
                for (; j < UnionArgCount && i < numRanges; ++i)
                {
                    // Batching matches the string-based Union, but each ExcelRange already holds
                    // its interop range, so no parsing is needed.
                    args[j] = listRanges[i].InteropRange;
                    ++j;
                }

                // Union takes Type.Missing (not null) for trailing arguments
                for (; j < UnionArgCount; ++j)
                {
                    args[j] = Type.Missing;
                }

                ret = ExcelApplication.Instance.InteropApplication.Union(args[0] as Range, args[1] as Range,
                    args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9],
                    args[10], args[11], args[12], args[13], args[14], args[15], args[16], args[17], args[18], args[19],
                    args[20], args[21], args[22], args[23], args[24], args[25], args[26], args[27], args[28], args[29]
                );

                //If this was our last iteration, stop
                if (i >= numRanges)
                {
                    break;
                }

                // store the ranges that 'earned' their own argument position so we can union the other early
                // ranges without re-unioning these arguments, an observed 40X performance improvement for the data 
                // set we tested with. Today we can avoid interop, but the union operator returning null bug in XL2007
                // make that a tricky change.
                prevRet = ret;
                // release the prior union's interop for GC.
                ret = null;
            }

            return new ExcelRange(ret);
        }

        [NotNull]
        internal static Range GetRangeFromA1String([NotNull]Worksheet sheet, string a1Range)
        {
            // The A1 text is first converted by GetUserSpecificA1String. The unconverted text is
            // tried only when the converted form differs and Excel rejected it with the
            // bad-formula code.
            string a1String = ExcelRangeStringUtils.GetUserSpecificA1String(a1Range);
            try
            {
                return sheet.Range[a1String, Type.Missing];
            }
            catch (COMException e)
            {
                //RTL builds seem to require the order we're expecting.
                //  This bug means the likely best path through this bug is to
                //  catch the bad-formula exception and confirm we're in an RTL
                //  build, and we were RTL.  Otherwise we'll be in a LTR build
                //  and unable to satisfy worksheets' expected RTL format for intersections.
                if (e.ErrorCode == BadFormulaErrorCode && a1String != a1Range)
                {
                    //try other way around
                    return sheet.Range[a1Range, Type.Missing];
                }
                // Any other COM failure, or a rejection of text the conversion left unchanged,
                // propagates to the caller.
                throw;
            }
        }
    }
}
