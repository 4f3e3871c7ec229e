/*
 * Wraps one reserved worksheet row that records a component's metadata in fixed cells. The first
 * cell holds an element type name, the second a reference to where the component sits on its
 * sheet, and the third holds either the serialized XML or, when the text is too long for one cell,
 * a reference into an extra reserved row. Subclasses read and write typed settings through
 * Serialize and Deserialize, which route through SetMetadataXml and GetMetadataXml. Instances made
 * by the copy constructor share the same worksheet row, so a write through either instance changes
 * the same cells.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    /// <summary>
    /// <para>Representation of a row of metadata in the excel sheet.</para>
    /// <para>A sheet row has at least 3 total cells.</para>
    /// <para>Each UI component generates some chaotic metadata in excel spread among
    /// many different rows. Each subclass of this abstract class handles parsing those
    /// rows into something meaningful and defines an API to deal with them. Each class is
    /// linked to what it represents via the ElementType property which contains the
    /// ElementType on the metadata.</para>
    ///
    /// <para>The first cell of each metadata row contains the ElementType of the xml data
    /// contained in the next cell to be deserialized.</para>
    ///
    /// <para>Since excel has a maximum cell value limit of MaxCharsPerCell the data
    /// in XmlData can span several additional rows.</para>
    /// </summary>
    public class MetadataSheetRow
    {

        /// <summary>max chars per excel cell including null char we value default 32766</summary>
        private static readonly int MaxCharsPerCell ;
        /// <summary>
        /// Runs once, before the type is first used; MaxCharsPerCell is read-only afterwards, so
        /// later configuration changes are not picked up while the type stays loaded.
        /// </summary>
        static MetadataSheetRow()
        {
            // Passes 32766 as the default value for the configured per-cell limit.
            int iCellMaxSize = oracle.adf.client.windows.common.ConfigurationUtils.GetItem("oracle.adf.client.windows.excel.common", @"uimetadata.metadatasheetrow", "MaxCharsPerCell", 32766) ;
            // Only values from 100 through 32766 inclusive are accepted, so a configured 20000 is
            // used as it is.
            if (iCellMaxSize >= 100 && iCellMaxSize <= 32766)
            {
                MetadataSheetRow.MaxCharsPerCell = iCellMaxSize ;
                if (oracle.adf.client.windows.common.logging.Logger.CommonLogger.IsVerbose)
                {
                    string logMessage = string.Format(@"MetadataSheetRow.static.ctor: overriding {0} with config file item, new value={1}", "MaxCharsPerCell", iCellMaxSize) ;
                    Logger.CommonLogger.LogVerbose(logMessage) ;
                }
            }
            else
            {
                // Out-of-range values are replaced rather than clamped, so a configured 50 and a
                // configured 40000 both end up as 32766.
                MetadataSheetRow.MaxCharsPerCell = 32766 ;
                if (oracle.adf.client.windows.common.logging.Logger.CommonLogger.IsVerbose)
                {
                    string logMessage = string.Format(@"MetadataSheetRow.static.ctor: ignoring config file item for {0}, value out of range ({1})", "MaxCharsPerCell", iCellMaxSize) ;
                    Logger.CommonLogger.LogVerbose(logMessage) ;
                }
            }
        }

        /// <summary>
        /// The whole worksheet row behind this metadata; every cell accessor below indexes into it,
        /// and copies made by the protected copy constructor hold the same range.
        /// </summary>
        private ExcelRange m_sheetRow ;

        /// <summary>
        /// Kept so that overflow rows can be reserved from the same manager when the XML outgrows
        /// one cell.
        /// </summary>
        private UIMetadataMgr m_metadataManager ;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        /// <param name="sheetRow">sheet row</param>
        internal MetadataSheetRow(UIMetadataMgr metadataManager, ExcelRange sheetRow)
        {
            // Nothing is reserved or written here, which suits a row whose cells already hold
            // metadata.
            m_sheetRow        = sheetRow ;
            m_metadataManager = metadataManager ;
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="copy">another instance to copy</param>
        protected MetadataSheetRow(MetadataSheetRow copy)
        {
            // Both instances point at the same ExcelRange, so the copy is a typed view over the
            // same cells rather than a separate row.
            m_sheetRow        = copy.m_sheetRow ;
            m_metadataManager = copy.m_metadataManager ;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        protected MetadataSheetRow(UIMetadataMgr metadataManager)
        {
            // Asks the manager for a fresh row; this constructor writes none of its cells, and
            // subclasses set the element type and origin afterwards.
            m_sheetRow        = metadataManager.ReserveNewMetadataRow();
            m_metadataManager = metadataManager;
        }

        /// <summary>
        /// Read-only list of supported component methods. Subclasses should
        /// derive and extend this overrides list from this base class.
        /// </summary>
        [SupportsConfigValidation(false)]
        [ValidationComment(@"this property is equivalent to enum/static")]
        virtual public List<string> ComponentMethods
        {
            get
            {
                // The base row lists no component methods; TableMetadata and
                // ReadOnlyTreeTableMetadata return their own static lists.
                return null;
            }
        }

        /// <summary>
        /// The Xml element type for this sheet row.
        /// </summary>
        [SupportsConfigValidation(false)]
        [ValidationComment(@"this property is const/static")]
        public String ElementType
        {
            get
            {
                ExcelRange elementTypeCell = ElementTypeCell ;
                object     value           = elementTypeCell.Value2 ;
                // An empty first cell gives null; any other value, numeric or text, is returned
                // through ToString.
                if (value == null)
                {
                    return null ;
                }
                return value.ToString() ;
            }
            set
            {
                ExcelRange elementTypeCell = ElementTypeCell ;
                elementTypeCell.Value2     = value ;
            }
        }

        /// <summary>
        /// The component id for this sheet row.
        /// </summary>
        virtual public string Id
        {
            get
            {
                return null ;
            }
        }

        /// <summary>
        /// Determines the state of the sheetrow.
        /// </summary>
        /// <returns>indicator whether this sheetrow is valid</returns>
        /// <remarks>
        /// check for a cell ref - if there is one for the component then 
        /// this is the second time the table component has been loaded, in 
        /// this case there are multiple table md locations for one table.
        /// This is considered invalid and we fail the load
        /// </remarks>
        [ValidationComment(@"utility property only referenced by DT")]
        [SupportsConfigValidation(false)]
        public bool IsValid
        {
            get
            {
                // The result depends only on what IsCellRef reports for the second cell; no other
                // cell is checked.
                return !this.OriginCell.IsCellRef() ;
            }
        }

        /// <summary>
        /// Range where the component is.
        /// </summary>
        public ExcelRange Origin
        {
            get
            {
                // Resolves the reference stored in the second cell to the range it points at, not
                // to the second cell itself.
                return OriginCell.GetCellRangeReference() ;
            }
        }

        /// <summary>
        /// Sheet containing component.
        /// </summary>
        public ExcelWorksheet OriginWorksheet
        {
            get
            {
                ExcelRange origin = Origin ;
                return origin.Worksheet ;
            }
        }

        /// <summary>
        /// Address formula associated with where the component is/should be.
        /// </summary>
        [ValidationComment(@"wrapper property - all validation is covered by Origin property")]
        [SupportsConfigValidation(false)]
        public string OriginAddress
        {
            get
            {
                // Returns the reference formula text held in the origin cell; the setter writes a
                // new reference from such text.
                ExcelRange originCell = OriginCell ;
                return originCell.GetCellRangeReferenceFormula() ;
            }
            set
            {
                ExcelRange originCell = OriginCell ;
                originCell.SetCellRangeReference(value) ;
            }
        }

        /// <summary>
        /// Sheet name part of OriginAddress.
        /// </summary>
        [ValidationComment(@"wrapper property - all validation is covered by Origin property")]
        [SupportsConfigValidation(false)]
        public string WorksheetName
        {
            get
            {
                // Reads the sheet name from the origin cell's reference formula instead of going
                // through Origin.
                return TempExcelUtils.GetSheetNameFromRangeRefFormula(OriginCell) ;
            }
        }

        /// <summary>
        /// Serialized metadata xml for component.
        /// </summary>
        internal string Xml
        {
            get
            {
                // Callers of Xml never see null from this getter; a null result is turned into an
                // empty string.
                string xml = GetMetadataXml() ;
                return xml == null ? string.Empty : xml ;
            }
            set
            {
                SetMetadataXml(value) ;
            }
        }

        /// <summary>
        /// Deletes this row and if need be, reserved rows containing xml metadata.
        /// </summary>
        public void Delete()
        {
            // The overflow reference must be read before anything is deleted, because deleting
            // this row removes the third cell that holds it.
            ExcelRange XmlCell      = this.XmlCell ;
            ExcelRange XmlCellValue = XmlCell.GetCellRangeReference() ;
            if (XmlCellValue != null)
            {
                // Removes the reserved overflow row that holds the split XML, when the third cell
                // points to one.
                XmlCellValue.DeleteCellRow() ;
            }

            ExcelRange OriginCell = this.OriginCell ;
            // Only then is this metadata row itself removed, through its second cell.
            OriginCell.DeleteCellRow();
        }

        /// <summary>
        /// Determines whether the metadata row has any references to a specific component.
        /// </summary>
        /// <param name="mdRowRemove">the component whose references may exist</param>
        /// <returns>true if references exist, false if not</returns>
        public virtual bool HasComponentReferences(MetadataSheetRow mdRowRemove)
        {
            return false;
        }

        /// <summary>
        /// Removes references to the passed in component.
        /// </summary>
        /// <param name="mdRowRemove">the component to be removed</param>
        public virtual void RemoveReferences(MetadataSheetRow mdRowRemove)
        {
            throw new NotImplementedException("RemoveReferences");
        }

        /// <summary>
        /// Utility that obtains metadata, deserialized into an object.
        /// </summary>
        /// <param name="type">type of object to deserializes into</param>
        /// <returns>deserialized metadata</returns>
        public Object Deserialize(Type type)
        {
            // Public wrapper over DeserializeMetadata, so code outside the class hierarchy can
            // read typed settings.
            return this.DeserializeMetadata(type);
        }

        /// <summary>
        /// Utility that stores metadata in serialized form into the XmlCell.
        /// </summary>
        /// <param name="obj">metadata object</param>
        public void Serialize(Object obj)
        {
            this.SerializeMetadata(obj);
        }

        /// <summary>
        /// Excel range row (e.g. row 10 --> range address = $10:$10).
        /// </summary>
        internal ExcelRange SheetRow
        {
            get
            {
                return m_sheetRow;
            }
        }

        /// <summary>
        /// Uniform access to where element type is (1st excel cell sheet row).
        /// </summary>
        /// <remarks>
        /// this range can be specified by any address, 
        /// by name, by column, by cell, by row, etc.
        /// </remarks>
        private ExcelRange ElementTypeCell
        {
            get
            {
                // Cell index 0 of the row holds the element type name, such as Table,
                // ReadOnlyTreeTable or ComponentXml.
                return this.SheetRow[0, 0];
            }
        }

        /// <summary>
        /// Uniform access to where component's origin is (2nd excel cell sheet row).
        /// </summary>
        private ExcelRange OriginCell
        {
            get
            {
                // Cell index 1 holds a reference to the component's origin on its sheet.
                return this.SheetRow[0, 1];
            }
        }

        /// <summary>
        /// Uniform access to where component's xml metadata (3 and beyond) excel cell sheet rows.
        /// </summary>
        /// <remarks>
        /// this range can be specified by any address, 
        /// by name, by column, by cell, by row, etc.
        /// </remarks>
        private ExcelRange XmlCell
        {
            get
            {
                // Cell index 2 holds the XML inline, or a reference to the third cell of an
                // overflow row when the XML is too long.
                return this.SheetRow[0, 2];
            }
        }

        /// <summary>
        /// Serializes metadata and stores data in xml cells.
        /// </summary>
        /// <param name="obj">metadata object</param>
        protected void SerializeMetadata(Object obj)
        {
            // Every call rewrites the cells: the object becomes an XML fragment, and
            // SetMetadataXml then chooses inline or split storage for it.
            string serializedXml = XmlHelper.SerializeXmlFragment(obj) ;
            this.SetMetadataXml(serializedXml);
        }

        /// <summary>
        /// Deserializes metadata from xml cells.
        /// </summary>
        /// <param name="type">type of object to deserialize</param>
        protected Object DeserializeMetadata(Type type)
        {
            // Reads whichever storage form is present through GetMetadataXml and hands the text to
            // XmlHelper together with the requested type.
            return XmlHelper.DeserializeXmlFragment(GetMetadataXml(), type) ;
        }

        /// <summary>
        /// Creates excel sheet row in whose cell, serialized xml metadata will be stored. 
        /// Caution, parentXmlCell.GetCellRangeReference() must be null.
        /// </summary>
        /// <param name="parentXmlCell">xml metadata cell (sheet row 3)</param>
        /// <returns>first cell of reserved row where to store xml metadata</returns>
        private ExcelRange CreateComponentXmlRow(ExcelRange parentXmlCell)
        {
            // The protected constructor reserves a new row from the same manager, so the overflow
            // text lives in a metadata row of its own.
            MetadataSheetRow childMetadataRow = new MetadataSheetRow(this.m_metadataManager);
            // Marks the reserved row so it can be told apart from component rows.
            childMetadataRow.ElementType      = @"ComponentXml";

            // The child's third cell becomes the first cell that SplitString writes into.
            ExcelRange childMetadataXmlRow    = childMetadataRow.XmlCell ;
            // Clears any inline XML before the parent cell is turned into a reference.
            parentXmlCell.Value2              = null;
            // From here on, GetMetadataXml on the parent follows this reference instead of reading
            // the cell value.
            parentXmlCell.SetCellRangeReference(childMetadataXmlRow);

            return childMetadataXmlRow;
        }

        /// <summary>
        /// Serializes xml metadata and stores it in the excel sheet row 
        /// dedicated to storing serialized metadata.
        /// </summary>
        /// <param name="xml">serialized xml</param>
        private void SetMetadataXml(String xml)
        {
            ExcelRange xmlCell      = this.XmlCell ;
            // A non-null reference means an overflow row already exists from an earlier long
            // write.
            ExcelRange currXmlCell  = xmlCell.GetCellRangeReference() ;

            // Text strictly shorter than the limit stays inline: with the default of 32766, a
            // 32765-character fragment goes into the third cell, while a 32766-character fragment
            // is split.
            if (xml.Length < MetadataSheetRow.MaxCharsPerCell)
            {
                // When the text shrinks from long to short, the old overflow row is deleted so
                // that no stale pieces remain behind the reference.
                if (currXmlCell != null)
                {
                    currXmlCell.DeleteCellRow();
                }

                xmlCell.Value2 = xml;
            }
            else
            {
                // An existing overflow row is reused, so repeated long writes do not reserve more
                // rows.
                if (currXmlCell == null)
                {
                    currXmlCell = this.CreateComponentXmlRow(xmlCell);
                }

                // Passes the per-cell limit so that each piece of the text fits into one cell,
                // starting at the overflow row's third cell.
                TempExcelUtils.SplitString(xml, currXmlCell, MetadataSheetRow.MaxCharsPerCell);
            }
        }

        /// <summary>
        /// Gets serialized xml metadata from the excel sheet row dedicated 
        /// to storing xml metadata.
        /// </summary>
        /// <returns>serialized xml</returns>
        private String GetMetadataXml()
        {
            ExcelRange xmlCell        = XmlCell ;
            ExcelRange xmlCellValue   = xmlCell.GetCellRangeReference() ;
            String     xml ;

            // When the third cell holds a reference, the pieces are joined back from the overflow
            // row, reversing the split done in SetMetadataXml.
            if (xmlCellValue != null)
            {
                xml = TempExcelUtils.JoinString(xmlCellValue);
            }
            else
            {
                // Otherwise the inline value is used, and an empty cell gives an empty string.
                object value      = xmlCell.Value2 ;
                xml = value == null ? string.Empty : value.ToString() ;
            }

            return xml;
        }

        /// <summary>
        /// Stringified representation.
        /// </summary>
        /// <returns>stringified representation</returns>
        public override string ToString()
        {
            // Id is null on the base row, so that field shows up empty for plain rows.
            return string.Format(@"ElementType: {0}, Id: {1}, OriginAddress: {2}", 
                                 ElementType, Id, OriginAddress);
        }

        /// <summary>
        /// Utility that changes origin.
        /// </summary>
        /// <param name="newOrigin">new origin</param>
        /// <remarks>used during pair sheet copy</remarks>
        public void UpdateOrigin(ExcelRange newOrigin)
        {
            // Only the second cell is rewritten; the element type and the XML stay as they were.
            OriginCell.SetCellRangeReference(newOrigin);
        }

    }
}
