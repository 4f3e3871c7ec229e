/*
 * Applies an XSLT stylesheet to metadata given either as a string or as bytes, returning output of
 * the same kind. The input is parsed with DTDs prohibited and no resolver, the stylesheet is
 * compiled on each call, and the result is written out. Any exception is reported through MsgUtils
 * and turned into a null result, so callers check for null rather than catching. Each Load
 * replaces the stylesheet compiled by the previous call on the same instance.
 */
using System;
using System.Xml.Xsl;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
   /// <summary>
   /// A wrapper to the C# 3.0 api that compiles an xslt and applies it to the
   /// supplied string to another string.
   /// </summary>
   sealed internal class XSLTransformer
   {
      private XslCompiledTransform m_xslTrans;

      public XSLTransformer()
      {
         // One compiled-transform object per wrapper, reloaded by every Transform call.
         m_xslTrans = new XslCompiledTransform();
      }

      public String Transform(String stylesheet, String input)
      {
         try
         {
            StringReader inStr = new StringReader(input);
            XmlReaderSettings inSettings = new XmlReaderSettings();
            // Input containing a DOCTYPE throws while parsing; the exception is caught below, so
            // the method returns null.
            inSettings.DtdProcessing = DtdProcessing.Prohibit;
            // With no resolver, external entities and documents referenced by the input are never
            // fetched.
            inSettings.XmlResolver = null;
            XPathDocument inDoc = new XPathDocument(XmlReader.Create(inStr, inSettings));
            XPathNavigator inNav = inDoc.CreateNavigator();
            StringReader ssStr = new StringReader(stylesheet);
            // The stylesheet itself is read with an XmlTextReader using default settings, unlike
            // the input.
            XmlTextReader ssTr = new XmlTextReader(ssStr);

            /// we could load this into a cache and reuse it when the same
            /// transform is run multiple times to save the repeated compilations
            m_xslTrans.Load(ssTr);

            StringWriter resStream = new StringWriter();
            // No argument list, so any stylesheet parameters take their default values. Output
            // goes to a string, so the stylesheet's declared encoding does not change how the text
            // is stored.
            m_xslTrans.Transform(inNav, null, resStream);
            return resStream.ToString();
         }
         catch (Exception e)
         {
            // Reports the failure together with the exception, then falls through to return null.
            MsgUtils.ReportError(ExcelCommonErrors.ErrorUimetadataXsltFailed.Message, e);
         }
         return null;
      }

      public byte[] Transform(String stylesheet, byte[] input)
      {
         try
         {
            // Bytes are handed to the parser as they are, so it detects the encoding from a
            // byte-order mark or the XML declaration.
            MemoryStream inStr = new MemoryStream(input);
            XmlReaderSettings inSettings = new XmlReaderSettings();
            inSettings.DtdProcessing = DtdProcessing.Prohibit;
            inSettings.XmlResolver = null;
            XPathDocument inDoc = new XPathDocument(XmlReader.Create(inStr, inSettings));
            XPathNavigator inNav = inDoc.CreateNavigator();
            StringReader ssStr = new StringReader(stylesheet);
            XmlTextReader ssTr = new XmlTextReader(ssStr);

            /// we could load this into a cache and reuse it when the same
            /// transform is run multiple times to save the repeated compilations
            m_xslTrans.Load(ssTr);

            MemoryStream resStream = new MemoryStream();
            // Writing to a stream applies the stylesheet's output settings, so flat-to-tree output
            // is indented UTF-8 bytes.
            m_xslTrans.Transform(inNav, null, resStream);
            // ToArray copies only the written bytes, not the stream's spare buffer capacity.
            return resStream.ToArray();
         }
         catch (Exception e)
         {
            // Same reporting as the string overload; callers get null on any failure, including a
            // null input array.
            MsgUtils.ReportError(ExcelCommonErrors.ErrorUimetadataXsltFailed.Message, e);
         }
         return null;
      }
   }
}
