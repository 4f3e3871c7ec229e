/*
 * Runs a conversion step by applying the stylesheet held in XSLStylesheet to the whole metadata
 * string. Subclasses supply only that stylesheet text, usually in their constructor.
 */
using System;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
   /// <summary>
   /// Defines a metadata converter that is implemented using an XSL stylesheet.
   /// </summary>
   internal abstract class XSLTBasedMetadataConverter : MetadataConverter
   {
      internal XSLTBasedMetadataConverter(String fromVersion, String toVersion)
         : base(fromVersion, toVersion)
      {

      }

      /// <inheritdoc />
      internal override bool TryConvertMetadata(String original, ref String converted)
      {
          // A fresh XSLTransformer compiles the stylesheet on every call. When the transform
          // fails, it reports the error and returns null, so converted becomes null and the method
          // returns false.
          converted = new XSLTransformer().Transform(XSLStylesheet, original);
          return converted != null;
      }

      /// <summary>
      /// Subclasses set this in their constructor, as FlatToTreeMetadataConverter does; the base
      /// class never assigns it.
      /// </summary>
      protected string XSLStylesheet
      {
          get;
          set;
      }
   }
}
