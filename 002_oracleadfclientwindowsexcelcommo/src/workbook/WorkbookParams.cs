/*
 * Packs a start mode, an application root and a set of name/value parameters into one fixed-width
 * character block framed by start and end tags, and parses such a block back. Each field occupies
 * a fixed slot padded with spaces. getBuffer fills every slot, and the char[] constructor checks
 * the length and both tags before reading the slots. Parameters travel as URL-encoded name=value
 * items joined by '/'. getParametersAsString skips items that would overflow the parameter slot,
 * and the setters bound the other fields so the slot copies in getBuffer fit.
 */
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.common.workbook
{
    public class WorkbookParams
    {
        private const string WorkbookParamStartTag = "[ADFDIPARAM_BEG]";
        private const string WorkbookParamEndTag = "[ADFDIPARAM_END]";
        private const string WorkbookParamItemSeparator = "/";
        private const string WorkbookParamNVSeparator = "=";

        /// <summary>
        /// Layout: the 16-character start tag sits at 0, mode at 16 (16 chars), app root at 32
        /// (2048 chars), parameters at 2080 (2048 chars), and the 16-character end tag at 4128.
        /// </summary>
        private const int WorkbookParamStartTagOffset = 0;
        private static readonly int WorkbookModeOffset
            = WorkbookParamStartTag.Length;
        private static readonly int WorkbookAppRootOffset
            = WorkbookModeOffset + WorkbookModeLen;
        private static readonly int WorkbookParametersOffset
            = WorkbookAppRootOffset + WorkbookAppRootLen;
        private static readonly int WorkbookParamEndTagOffset
            = WorkbookParametersOffset + WorkbookParametersLen;

        private const int WorkbookModeLen = 16;
        private const int WorkbookAppRootLen = 2048;
        private const int WorkbookParametersLen = 2048;

        private const char WorkbookParamPadChar = ' ';
        private static readonly char[] WorkbookParamPadCharArray
            = new char[] { WorkbookParamPadChar };

        /// <summary>
        /// 16 + 16 + 2048 + 2048 + 16 = 4144. The char[] constructor accepts only a buffer of
        /// exactly this length.
        /// </summary>
        public static readonly int WorkbookParamBufLen
            = WorkbookParamStartTag.Length + WorkbookModeLen + WorkbookAppRootLen + WorkbookParametersLen + WorkbookParamEndTag.Length;

        private string m_mode;
        private string m_appRoot;
        private Dictionary<string, string> m_parameters;

        /// <summary>
        /// Leaves mode, app root and parameters null. getBuffer then writes those slots as pure
        /// padding.
        /// </summary>
        public WorkbookParams()
        {
        }

        public WorkbookParams(char[] buffer)
        {
            // The length is checked first because every tag and slot read below assumes the fixed
            // offsets.
            if (buffer.Length != WorkbookParamBufLen)
            {
                throw new ExcelCommonErrors.ParamBadBuffLenException(buffer.Length);
            }

            string startTagBuf = new string(buffer, WorkbookParamStartTagOffset,
                WorkbookParamStartTag.Length);
            if (!startTagBuf.Equals(WorkbookParamStartTag))
            {
                throw new ExcelCommonErrors.ParamBadStartTagException(startTagBuf);
            }

            string endTagBuf = new string(buffer, WorkbookParamEndTagOffset,
                WorkbookParamEndTag.Length);
            if (!endTagBuf.Equals(WorkbookParamEndTag))
            {
                throw new ExcelCommonErrors.ParamBadEndTagException(endTagBuf);
            }

            // TrimEnd removes the padding, so any trailing spaces in an original value are lost
            // too, and an all-space slot reads back as "".
            m_mode = new string(buffer, WorkbookModeOffset,
                WorkbookModeLen).TrimEnd(WorkbookParamPadCharArray);
            m_appRoot = new string(buffer, WorkbookAppRootOffset,
                WorkbookAppRootLen).TrimEnd(WorkbookParamPadCharArray);
            // The trimmed text goes through setParameters. Its 2048-character check cannot fail
            // here because the slot itself holds only 2048 characters.
            string paramsBuf = new string(buffer, WorkbookParametersOffset,
                WorkbookParametersLen).TrimEnd(WorkbookParamPadCharArray);
            // compose the hash map from the string
            setParameters(paramsBuf);
        }

        public char[] getBuffer()
        {
            char[] buffer = new char[WorkbookParamBufLen];

            charCopy(WorkbookParamStartTag, buffer, WorkbookParamStartTagOffset,
                WorkbookParamStartTag.Length, WorkbookParamPadChar);
            // The setters cap mode at 16 and app root at 2048 characters, and values read by the
            // constructor already fit, so these copies stay within their slots.
            charCopy(m_mode, buffer, WorkbookModeOffset, WorkbookModeLen, WorkbookParamPadChar);
            charCopy(m_appRoot, buffer, WorkbookAppRootOffset, WorkbookAppRootLen, WorkbookParamPadChar);
            // A null m_parameters, as left by the default constructor, serializes as an empty
            // string.
            string paramsStr = getParametersAsString(m_parameters, null);
            charCopy(paramsStr, buffer, WorkbookParametersOffset, WorkbookParametersLen,
                WorkbookParamPadChar);
            charCopy(WorkbookParamEndTag, buffer, WorkbookParamEndTagOffset,
                WorkbookParamEndTag.Length, WorkbookParamPadChar);

            return buffer;
        }

        public string getString()
        {
            return new string(getBuffer());
        }

        public string getMode()
        {
            return m_mode;
        }

        /// <summary>
        /// Null is accepted and later written as an all-padding slot.
        /// </summary>
        public void setMode(string mode)
        {
            if (mode != null && mode.Length > WorkbookModeLen)
            {
                throw new ExcelCommonErrors.ParamBadModeLenException(mode.Length);
            }
            m_mode = mode;
        }

        public string getAppRoot()
        {
            return m_appRoot;
        }

        public void setAppRoot(string appRoot)
        {
            if (appRoot != null && appRoot.Length > WorkbookAppRootLen)
            {
                throw new ExcelCommonErrors.ParamBadApprootLenException(appRoot.Length);
            }
            m_appRoot = appRoot;
        }

        public Dictionary<string, string> getParameters()
        {
            return m_parameters;
        }
        /// <summary>
        /// The dictionary makes a round trip through the encoded string, so the stored dictionary
        /// is a fresh one. Because leftOvers is null, items that do not fit in 2048 characters are
        /// dropped.
        /// </summary>
        public void setParameters(Dictionary<string, string> parameters)
        {
            setParameters(getParametersAsString(parameters, null));
        }

        /// <summary>
        /// Pads the whole slot first, so a shorter value leaves no stale characters behind. A null
        /// or empty value leaves only padding, and a value longer than the slot throws.
        /// </summary>
        private static void charCopy(string str, char[] buffer,
            int dstOffset, int dstLen, char fill)
        {
            // fill the destination with the pad char
            string strFill = new string(WorkbookParamPadChar, dstLen);
            strFill.CopyTo(0, buffer, dstOffset, dstLen);

            if (str != null)
            {
                int srcLen = str.Length;
                if (srcLen > 0)
                {
                    if (srcLen > dstLen)
                    {
                        throw new ExcelCommonErrors.ParamCopyLenException(dstLen, srcLen);
                    }
                    str.CopyTo(0, buffer, dstOffset, srcLen);
                }
            }
        }

        /// <summary>
        /// Always replaces the dictionary. Null or empty input gives an empty dictionary, not null.
        /// </summary>
        private void setParameters(string parameters)
        {
            m_parameters = new Dictionary<string, string>();

            if (parameters != null && parameters.Length > 0)
            {
                if (parameters.Length > WorkbookParametersLen)
                {
                    throw new ExcelCommonErrors.ParamBadParametersLenException(parameters.Length);
                }

                // Empty items, produced by leading, trailing or doubled separators, are skipped
                // below.
                string[] workbookParams = parameters.Split(new string[] { WorkbookParamItemSeparator }, System.StringSplitOptions.None);
                foreach (string workbookParam in workbookParams)
                {
                    if (workbookParam == null || workbookParam.Length == 0)
                    {
                        continue;
                    }

                    // "a=b" gives name a and value b. "a" gives value "". For "a=b=c" the value is
                    // b and the rest is ignored.
                    string[] workbookNameValue = workbookParam.Split(new string[] { WorkbookParamNVSeparator }, System.StringSplitOptions.None);
                    string encodedName = InternetUtils.UrlDecode(workbookNameValue[0]);
                    string value = workbookNameValue.Length < 2 || workbookNameValue[1] == null ? string.Empty
                        : InternetUtils.UrlDecode(workbookNameValue[1]);

                    // Dictionary.Add throws if two items decode to the same name.
                    m_parameters.Add(encodedName, value);
                }
            }
        }

        /// <summary>
        /// When leftOvers is given, it receives the unencoded name and value of each item that did
        /// not fit.
        /// </summary>
        public static string getParametersAsString(Dictionary<string, string> parameters,
                Dictionary<string, string> leftOvers)
        {
            StringBuilder buf = new StringBuilder();

            if (parameters != null)
            {
                foreach (string name in parameters.Keys)
                {
                    string encodedName = InternetUtils.UrlEncode(name);
                    string value = parameters[name];
                    string encodedValue = InternetUtils.UrlEncode(value);
                    string nameValue = encodedName + WorkbookParamNVSeparator +
                        encodedValue;
                    // The separator goes before every item except the first, giving "a=1/b=2".
                    if (buf.Length > 0)
                    {
                        nameValue = WorkbookParamItemSeparator + nameValue;
                    }
                    // The length check includes the separator. A skipped item does not stop the
                    // loop, so a later, shorter item can still fit: at 2045 characters, "/bb=2"
                    // (5) is skipped but "/b=" (3) reaches exactly 2048 and is kept.
                    bool appended = append(buf, nameValue, WorkbookParametersLen);
                    if (!appended && leftOvers != null)
                    {
                        // This item wont fit - its sunk
                        leftOvers.Add(name, value);
                    }
                }
            }

            return buf.ToString();
        }

        private static bool append(StringBuilder sb, string value, int max)
        {
            // Reaching exactly max is allowed.
            if ((sb.Length + value.Length) <= max)
            {
                sb.Append(value);
                return true;
            }
            return false;
        }
    }
}
