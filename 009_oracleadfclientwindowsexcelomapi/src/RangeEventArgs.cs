/*
 * Event data carrying the ExcelRange an event concerns; a null target is rejected at construction,
 * so Target is never null, and ToString prefixes it with "Target: ".
 */
using System;
using JetBrains.Annotations;

namespace oracle.adf.client.windows.excel.om.api
{
    public class RangeEventArgs : EventArgs
    {
        [NotNull]
        public ExcelRange Target { get; private set; }

        internal RangeEventArgs([NotNull]ExcelRange target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            Target = target;
        }

        public override string ToString()
        {
            return "Target: " + Target;
        }
    }
}
