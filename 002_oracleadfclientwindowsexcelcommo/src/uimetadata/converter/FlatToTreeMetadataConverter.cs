/*
 * Restructures flat workbook metadata into a tree by means of an XSLT stylesheet. Every Workbook
 * element is copied with its attributes and children, and all Worksheet elements in the document
 * are appended inside it. Each Worksheet gets deep copies of those CellComponent children whose
 * parent's Origin attribute names the same sheet. GetStructuredXml applies this stylesheet
 * directly as well as through this converter type.
 */
using System;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
    /// <summary>
    /// Metadata converter that restructures flat workbook metadata into a
    /// workbook / worksheet / component tree.
    /// </summary>
    internal class FlatToTreeMetadataConverter : XSLTBasedMetadataConverter
    {
        /// <summary>
        /// The sheet id is the text of Origin before the first '!' ("Sheet1!B2" gives "Sheet1"). A
        /// component lands under a Worksheet when its CellComponent's Origin has the same prefix as
        /// the Origin on the Worksheet's parent. Components named Workbook or Worksheet are never
        /// copied into a sheet, and the generic mode copies any node unchanged. Being a public
        /// const, this text is copied into every assembly that uses it.
        /// </summary>
        public const String Stylesheet = @"<?xml version=""1.0"" encoding=""utf-8""?>
         <xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
            <xsl:output method=""xml"" indent=""yes"" encoding=""utf-8"" />
            <xsl:template match=""/"">
               <xsl:apply-templates select=""//Workbook""/>
            </xsl:template>
            <xsl:template match=""//Workbook"">
               <xsl:copy>
                  <xsl:apply-templates select=""@* | node()"" mode=""generic""/>
                  <xsl:apply-templates select=""//Worksheet"" mode=""sheet""/>
               </xsl:copy>
            </xsl:template>
            <xsl:template match=""//Worksheet"" mode=""sheet"">
               <xsl:variable name=""worksheetId"">
                  <xsl:value-of select=""substring-before(../@Origin, '!')""/>
               </xsl:variable>
               <xsl:copy>
                  <xsl:apply-templates select=""@* | node()"" mode=""generic""/>
                  <xsl:apply-templates select=""//CellComponent/*"" mode=""component"">
                     <xsl:with-param name=""wid"" select=""$worksheetId""/>
                  </xsl:apply-templates>
               </xsl:copy>
            </xsl:template>
            <xsl:template match=""//CellComponent/*"" mode=""component"">
               <xsl:param name=""wid""/>
               <xsl:if test=""substring-before(../@Origin, '!') = $wid"">
                  <xsl:if test=""(name() != 'Workbook') and (name() != 'Worksheet')"">
                     <xsl:copy-of select="".""/>
                  </xsl:if>
               </xsl:if>
            </xsl:template>
            <xsl:template match=""@* | node()"" mode=""generic"">
               <xsl:copy>
                  <xsl:apply-templates select=""@* | node()"" mode=""generic""/>
               </xsl:copy>
            </xsl:template>
         </xsl:stylesheet>";

        /// <summary>
        /// Both versions are null, so this converter marks no place in a version chain.
        /// </summary>
        internal FlatToTreeMetadataConverter()
            : base(null, null)
        {
            // Must run before any TryConvertMetadata call, since the base transform reads this
            // property.
            XSLStylesheet = Stylesheet;
        }

    }
}
