/*
 * RowCache turns a row's mode, ids and flags into one stored string and parses that string back
 * through its constructor, and these tests round-trip values through GetCacheString. The stored
 * text starts with eight checksum characters ahead of the payload; changing one payload character,
 * or replacing the last character with "1", makes the parsed row invalid. An invalid row reports
 * Unknown mode and a null RowRef, while reading its RowId throws. Null, empty and digits-only text
 * are all rejected without an exception.
 */
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// The text a table keeps for each row: encoded, check-summed and read back.
    /// </summary>
    public class RowCacheTests
    {
        [Fact]
        public void EditRowStateSurvivesTheStoredText()
        {
            // The values contain a space, a slash, "=" and "&", so the round trip also shows that
            // such characters inside a value do not split fields.
            var row = new RowCache
            {
                RowMode = RTTableComponent.RowMode.UpdateOnly,
                RowId = "id 7/x",
                RowRef = "R12",
                RowKey = "k=1&2",
                RowChangeIndicator = "v3",
                ErrorRowRef = "E4",
            };

            string stored = row.GetCacheString();
            // Neither the RowId value nor any field label containing "id" appears verbatim, so the
            // payload is not stored as plain text.
            Assert.DoesNotContain("id", stored);

            var read = new RowCache(stored);
            Assert.False(read.IsInvalidCacheString);
            Assert.Equal(RTTableComponent.RowMode.UpdateOnly, read.RowMode);
            Assert.Equal("id 7/x", read.RowId);
            Assert.Equal("R12", read.RowRef);
            Assert.Equal("k=1&2", read.RowKey);
            Assert.Equal("v3", read.RowChangeIndicator);
            Assert.Equal("E4", read.ErrorRowRef);
        }

        [Fact]
        public void InsertRowKeepsItsUploadedFlagButNoKey()
        {
            // An insert row keeps Uploaded, but the RowKey set here does not come back after the
            // round trip.
            var row = new RowCache { RowMode = RTTableComponent.RowMode.InsertOnly, Uploaded = true, RowKey = "k" };

            var read = new RowCache(row.GetCacheString());
            Assert.Equal(RTTableComponent.RowMode.InsertOnly, read.RowMode);
            Assert.True(read.Uploaded);
            Assert.Null(read.RowKey);
        }

        [Fact]
        public void ChangedTextFailsTheIntegrityCheck()
        {
            var row = new RowCache { RowMode = RTTableComponent.RowMode.UpdateOnly, RowId = "42" };
            string stored = row.GetCacheString();
            // One payload character changed after the eight checksum digits.
            char c = stored[8] == 'A' ? 'B' : 'A';
            string tampered = stored.Substring(0, 8) + c + stored.Substring(9);

            var read = new RowCache(tampered);
            Assert.True(read.IsInvalidCacheString);
            Assert.Equal(RTTableComponent.RowMode.Unknown, read.RowMode);
            Assert.Null(read.RowRef);
            // Unlike RowRef, which is null, RowId of an invalid row throws instead of returning a
            // value.
            Assert.Throws<RTErrors.RowcacheDataInvalidException>(() => read.RowId);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("0000000000")]
        public void MissingOrForeignTextIsInvalid(string stored)
        {
            Assert.True(new RowCache(stored).IsInvalidCacheString);
        }

        [Fact]
        public void UnknownVersionIsInvalid()
        {
            string stored = new RowCache { RowMode = RTTableComponent.RowMode.InsertOnly }.GetCacheString();
            // Only the last character is replaced, with "1"; the test reads it as the format
            // version, and the parser rejects that value.
            Assert.True(new RowCache(stored.Substring(0, stored.Length - 1) + "1").IsInvalidCacheString);
        }
    }
}
