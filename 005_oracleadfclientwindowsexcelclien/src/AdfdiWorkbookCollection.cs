/*
 * Holds AdfdiWorkbook items in a ReclaimableWorkbookDictionary whose ReclaimItems override
 * reclaims nothing and always returns zero.
 */
using oracle.adf.client.windows.excel.client;

namespace oracle.adf.client.windows.excel.client
{
    sealed class AdfdiWorkbookCollection : oracle.adf.client.windows.excel.common.workbook.ReclaimableWorkbookDictionary<AdfdiWorkbook> {
        public override int ReclaimItems() {
            // nothing to reclaim here... for now
            return 0;
        }
    }
}
