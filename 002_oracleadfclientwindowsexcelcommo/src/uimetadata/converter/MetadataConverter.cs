/*
 * Abstract base for one step of a metadata upgrade: each instance records the schema version it
 * reads and the version it writes. TryConvertMetadata turns one metadata XML string into the next
 * one. The registry chains steps by following ToVersion from each step to the next, and the
 * conversion manager feeds each step's output string into the following step.
 */
using System;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
   /// <summary>
   /// Defines an object capable of converting workbook UI metadata from
   /// one schema version to another.
   /// </summary>
   internal abstract class MetadataConverter
   {

      /// <summary>
      /// Creates a new converter instance capable of converting from
      /// version A to version B.
      /// </summary>
      /// <param name="fromVersion">the source metadata version</param>
      /// <param name="toVersion">the destination version</param>
      internal MetadataConverter(String fromVersion, String toVersion)
      {
         // Both values are stored unchecked; FlatToTreeMetadataConverter passes null for both.
         FromVersion = fromVersion;
         // FindConverters reads ToVersion to choose the next step, so a chain reaches the current
         // version only if its last step's ToVersion equals that version string exactly.
         ToVersion = toVersion;
      }

      /// <value>
      /// The source version.
      /// </value>
      internal string FromVersion { get; private set; }

      /// <value>
      /// The destination version.
      /// </value>
      internal string ToVersion { get; private set; }

      /// <summary>
      /// Converts the original document to a converted document.
      /// </summary>
      /// <param name="original">the original document</param>
      /// <param name="converted">the converted document</param>
      /// <returns><c>true</c> if the document was converted, <c>false</c> otherwise</returns>
      internal abstract bool TryConvertMetadata(String original, ref String converted);
   }
}
