/*
 * COM interop helpers. ReleaseComObject drops a wrapper reference and swallows any error.
 * GetDiagnosticInfo reflects over a type's public properties to build a debug description of an
 * object. GetDiagnosticInfo and WriteList carry Conditional("DEBUG"), so outside DEBUG builds
 * calls to them compile away and the ref string keeps whatever value the caller passed. WriteList
 * formats one titled list of key/value pairs, sorted by key, into a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using JetBrains.Annotations;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class InteropAppUtils
    {
        internal static void ReleaseComObject([CanBeNull] object comObject)
        {
            try
            {
                // Every exception is ignored, including those Marshal.ReleaseComObject raises for
                // null or non-COM arguments, so such arguments return quietly.
                Marshal.ReleaseComObject(comObject);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// If this assembly was built as DEBUG or the ignored <see cref="Logger"/> is in DebugMode, this method will
        /// return a non-empty string for <paramref name="debugInfo"/>.In release builds, <paramref name="debugInfo"/>
        /// will always be null and the method call will have no impact, even if the Logger is reinitialized with
        /// DebugMode-false.
        /// </summary>
        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        internal static void GetDiagnosticInfo(Type targetType,[CanBeNull] object target,[NotNull] ref string debugInfo)
        {
            StringBuilder debugInfoBuilder = new StringBuilder();
            
            debugInfoBuilder.AppendLine("Type: " + targetType);

            // A null target yields only the type line and the "object is null" marker; no
            // reflection is attempted.
            if (target == null)
            {
                debugInfoBuilder.AppendLine("object is null");
                debugInfo = debugInfoBuilder.ToString();
                return;
            }

            PropertyInfo[] properties = targetType.GetProperties();
            if (properties == null || properties.Length == 0)
            {
                debugInfoBuilder.AppendLine("No properties found.");
                debugInfo = debugInfoBuilder.ToString();
                return;
            }

            List<KeyValuePair<string, string>> comProps = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> failedProps = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> nonComProps = new List<KeyValuePair<string, string>>();
            // Each property is read late-bound through InvokeMember and placed in one of three
            // lists: COM-object values, plain values, or reads that threw.
            foreach (PropertyInfo prop in properties)
            {
                string propName = prop.Name;
                string propVal;
                try
                {
                    object invokedVal = targetType.InvokeMember(propName,
                        BindingFlags.GetProperty, null,
                        target, null);

                    propVal = invokedVal == null ? "<null>" : invokedVal.ToString();

                    if (invokedVal != null && invokedVal.GetType().IsCOMObject)
                    {
                        comProps.Add(new KeyValuePair<string, string>(propName, propVal));
                    }
                    else
                    {
                        nonComProps.Add(new KeyValuePair<string, string>(propName, propVal));
                    }
                }
                catch (Exception e)
                {
                    // InvokeMember wraps a getter's own exception in a TargetInvocationException,
                    // so the inner message is preferred when present.
                    propVal = e.InnerException == null? e.Message : e.InnerException.Message;
                    failedProps.Add(new KeyValuePair<string, string>(propName, propVal));
                }
            }

            WriteList("Properties:", nonComProps, debugInfoBuilder);
            WriteList("COM Properties:", comProps, debugInfoBuilder);
            WriteList("Failed Properties:", failedProps, debugInfoBuilder);

            debugInfo = debugInfoBuilder.ToString();
        }

        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        private static void WriteList(string title, List<KeyValuePair<string, string>> list, StringBuilder sb)
        {
            if (list.Count == 0)
            {
                return;
            }
            
            sb.AppendLine(title);

            // Ordinal comparison orders entries by property name regardless of the current
            // culture.
            list.Sort((x, y) => string.Compare(x.Key, y.Key, StringComparison.Ordinal));

            foreach (KeyValuePair<string, string> s in list)
            {
                sb.Append(s.Key)
                    .Append(": ")
                    .AppendLine(s.Value);
            }
            // Each list ends with a separator line and a blank line, so consecutive lists stay
            // visually apart.
            sb.AppendLine("~~~~~~")
                .AppendLine();
        }
    }
}
