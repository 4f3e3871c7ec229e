using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    internal static class StringHelper
    {
        //assign a pattern to be replaced by the pattern not defined here.
        //http://www.regular-expressions.info/examplesprogrammer.html
        //used to mask user directory, or server names.
        //pattern should be regular expression; mask is pure text
        internal const string SensitiveInfoMask = "{user profile directory}";

        internal static string SafeFormat(String fmt, params Object[] args)
        {
            if (fmt == null)
            {
                return "fmt is null";
            }
            if (args == null)
            {
                return fmt + ", args is null";
            }

            try //wrap format in a try
            {
                try //try formatting
                {
                    return String.Format(fmt, args);
                }
                catch (FormatException fe)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(fmt);
                    sb.Append(" [").Append(fe.Message).Append("]");
                    foreach (Object arg in args)
                    {
                        sb.Append("(").Append(arg).Append(")");
                    }

                    string sosFormat = sb.ToString();
                    HealthCheckLogger.Logger.LogToReport(fe.ToString());
                    return sosFormat;
                }
            }
            catch (Exception)
            {
                return fmt;
            }
        }

        //it mainly replaces the repeated directory for the log file.
        internal static List<KeyValuePair<String, String>> SensitiveInfoPatterns { get; set; }

        internal static String ReplaceSensitiveInfo(String inputString)
        {
            string result = inputString;
            foreach (KeyValuePair<string, string> kvp in SensitiveInfoPatterns)
            {
                result = Regex.Replace(result, kvp.Key, kvp.Value);
            }
            return result;
        }
    }
}
