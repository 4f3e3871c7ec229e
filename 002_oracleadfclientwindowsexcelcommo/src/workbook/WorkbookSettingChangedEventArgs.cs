/*
 * Carries one workbook setting's name together with its before and after values, so the raiser can
 * skip notifying when nothing actually changed; subscribers can read only the name.
 */
using System;
namespace oracle.adf.client.windows.excel.common.workbook
{
    public class WorkbookSettingChangedEventArgs : EventArgs
    {
        public string Name { get; private set; }
        private object OldValue { get; set; }
        private object NewValue { get; set; }

        internal WorkbookSettingChangedEventArgs(string name, object oldValue, object newValue)
        {
            Name = name;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Returns true if the old and new values are different.
        /// </summary>
        internal bool IsChanged()
        {
            // Two nulls count as unchanged and a single null as changed. Otherwise Equals decides,
            // so "a" to "a" is unchanged, while null to "" is changed.
            if (OldValue == null && NewValue == null)
                return false;

            if (OldValue != null && NewValue == null)
                return true;

            if (OldValue == null && NewValue != null)
                return true;

            return !OldValue.Equals(NewValue);
        }
    }
}
