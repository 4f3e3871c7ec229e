/*
 * Reads a page definition XML file into lists of bindings and parameters and records whether the
 * load succeeded. The public constructor stores the usage id, creates both lists and then loads
 * the file. Load opens the XML, checks the root element and passes the bindings and parameters
 * elements to builders. The builders create one object per recognized child and keep only those
 * with an Id. Element names are compared in lowercase, and IsValid records the outcome that Equals
 * and GetHashCode depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  /// <summary>
  /// Represents the parts of a pageDef file that we are interested in.
  /// </summary>
  internal sealed class PageDef
  {
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    internal PageDef( string usageId, string path )
    {
      // Nulls are rejected, so a PageDef from this constructor always has a usage id, which Equals
      // and GetHashCode rely on when it is valid.
      if ( usageId == null )
      {
        throw new ArgumentNullException( "usageId" );
      }
      if ( path == null )
      {
        throw new ArgumentNullException( "path" );
      }
      m_usageId = usageId;
      // Both lists must exist before Load, because CreateBindingsList and CreateParametersList add
      // to them.
      m_bindingsList = new List<PageDefBinding>();
      m_parametersList = new List<PageDefParameter>();
      // The bool returned by Load is not used here; the outcome is read later through IsValid.
      Load( path );
    }

    /// <summary>
    /// Constructor
    /// </summary>
    private PageDef()
    {
      // Leaves m_filePath and m_usageId null and m_isValid false, so HasFile is false, FilePath is
      // empty and UsageId is null. The lists are still created, so Bindings and Parameters never
      // return null.
      m_bindingsList = new List<PageDefBinding>();
      m_parametersList = new List<PageDefParameter>();
    }
    public static PageDef CreateEmptyPageDef()
    {
      return new PageDef();
    }
    #endregion

    public const string PageDefBindingTypeLowercaseAction = "action";
    public const string PageDefBindingTypeLowercaseButton = "button";
    public const string PageDefBindingTypeLowercaseComment = "#comment";
    public const string PageDefBindingTypeLowercaseAttributeValues = "attributevalues";
    public const string PageDefBindingTypeLowercaseGraph = "graph";
    public const string PageDefBindingTypeLowercaseList = "list";
    public const string PageDefBindingTypeLowercaseNavigationList = "navigationlist";
    public const string PageDefBindingTypeLowercaseListOfValues = "listofvalues";
    public const string PageDefBindingTypeLowercaseMethodAction = "methodaction";
    public const string PageDefBindingTypeLowercaseTable = "table";
    public const string PageDefBindingTypeLowercaseTree = "tree";

    public const string PageDefExecutableTypeLowercaseIterator = "iterator";

    /// <summary>
    /// Each array groups the lowercase element names of related binding types, for testing a
    /// binding's type against.
    /// </summary>
    public static readonly string[] PageDefBindingFilterAction = new string[] { PageDefBindingTypeLowercaseAction, PageDefBindingTypeLowercaseMethodAction };
    public static readonly string[] PageDefBindingFilterAttributeValues = new string[] { PageDefBindingTypeLowercaseAttributeValues };
    public static readonly string[] PageDefBindingFilterList = new string[] { PageDefBindingTypeLowercaseList, PageDefBindingTypeLowercaseNavigationList };
    public static readonly string[] PageDefBindingFilterTable = new string[] { PageDefBindingTypeLowercaseTable };
    public static readonly string[] PageDefBindingFilterTree = new string[] { PageDefBindingTypeLowercaseTree };
    public static readonly string[] PageDefBindingFilterLabelable = new string[] {
          PageDefBindingTypeLowercaseAttributeValues,
          PageDefBindingTypeLowercaseList, 
          PageDefBindingTypeLowercaseTable 
      };

    private const string ElementPageDefLowercase = "pagedefinition";
    private const string ElementParametersLowercase = "parameters";
    private const string ElementParameterLowercase = "parameter";
    private const string ElementExecutablesLowercase = "executables";
    private const string ElementBindingsLowercase = "bindings";

    #region Private Fields

    private List<PageDefBinding> m_bindingsList;

    private string m_filePath;

    private bool m_isValid;

    private string m_usageId;
    private List<PageDefParameter> m_parametersList;
    #endregion


    #region Properties

    public string UsageId
    {
      get { return m_usageId; }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by a caller are seen by FindBinding;
    /// Parameters works the same way.
    /// </summary>
    public List<PageDefBinding> Bindings
    {
      get { return m_bindingsList; }
    }

    public List<PageDefParameter> Parameters
    {
      get { return m_parametersList; }
    }

    public string FilePath
    {
      // Returns empty rather than null when no file was given, as for CreateEmptyPageDef.
      get { return m_filePath == null ? string.Empty : m_filePath; }
    }

    public string FileName
    {
      get
      {
        if ( m_filePath == null )
        {
          // Shouldn't ever happen.
          return string.Empty;
        }
        // Example: C:\model\EmpPageDef.xml gives EmpPageDef.
        return Path.GetFileNameWithoutExtension( m_filePath );
      }
    }

    public bool HasFile
    {
      get { return m_filePath != null; }
    }

    /// <summary>
    /// Indicates whether the PageDef is valid and can be used to configure the DataBinder.
    /// </summary>
    public bool IsValid
    {
      get { return m_isValid; }
    }
    #endregion

    #region Overridden Methods

    public override string ToString()
    {
      string s = "PageDef: usage id: {0}, path: {1}";
      // Missing values print as the word null, so an empty PageDef shows both fields as null.
      return string.Format( s, m_usageId != null ? m_usageId : "null", m_filePath != null ? m_filePath : "null" );
    }

    /// <summary>
    /// Overrides the inherited Equals. Checks if two objects are equal. 
    /// They are equal if this object is valid and it has the same usage id
    /// as the other object, or if both objects are invalid.
    /// </summary>
    /// <param name="obj">The other object to compare this one to.</param>
    /// <returns>True if objects are valid and have same usage id, or if both objects are invalid, false otherwise.</returns>
    public override bool Equals( object obj )
    {
      PageDef pageDef = obj as PageDef;
      if ( pageDef == null )
      {
        return false;
      }

      // Usage ids are compared ordinally. Example: valid PageDefs with ids a and a are equal, but
      // a and A are not. Any two invalid PageDefs are equal, and a valid one never equals an
      // invalid one.
      if ( this.IsValid && pageDef.IsValid )
      {
        return this.UsageId.Equals( pageDef.UsageId );
      }
      else if ( !this.IsValid && !pageDef.IsValid )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Overrides inherited method. Uses the GetHashCode of the usage id when valid.
    /// </summary>
    /// <returns>The integer that belongs to this PageDef object.</returns>
    public override int GetHashCode()
    {
      // Matches Equals: equal valid objects share a usage id and therefore a hash, and all invalid
      // objects hash to 0. Not reading UsageId when invalid also covers the empty PageDef, whose
      // usage id is null.
      if ( this.IsValid )
      {
        return this.UsageId.GetHashCode();
      }
      else
      {
        return 0;
      }
    }
    #endregion


    #region Internal Methods

    /// <summary>
    /// Finds the binding with the specified id and type.
    /// </summary>
    /// <param name="id">The binding id (name attribute).</param>
    /// <param name="type">The class type for the binding.</param>
    /// <returns>The binding with the id and type. If not found, returns null.</returns>
    public PageDefBinding FindBinding( string id, Type type )
    {
      if ( id == null )
      {
        return null;
      }
      // Returns the first match in file order. Id is compared ignoring case, and type, when given,
      // must be the exact runtime type. Example: FindBinding("name", typeof(PageDefBindingList))
      // skips an attributeValues binding called Name and returns a list binding called NAME.
      // binding.Id is never null here, because only bindings with an Id are added.
      foreach ( PageDefBinding binding in m_bindingsList )
      {
        if ( binding.Id.Equals( id, StringComparison.OrdinalIgnoreCase ) )
        {
          if ( type == null || binding.GetType() == type )
          {
            return binding;
          }
        }
      }
      return null;
    }
    #endregion


    #region Private Methods

    private bool Load( string pageDefFilePath )
    {
      // Remember the file path.
      m_filePath = pageDefFilePath;

      XmlDocument doc = null;
      try
      {
        Logger.CommonLogger.LogVerbose( "Loading Page Definition file: " + pageDefFilePath );
        doc = new XmlDocument();
        // With no resolver, XmlDocument does not fetch external DTDs or entities referenced by the
        // file.
        doc.XmlResolver = null;
        doc.Load( pageDefFilePath );
      }
      catch ( Exception x )
      {
        // For the purpose of this warning, we only care about the name, not the extension.
        Logger.CommonLogger.LogWarning( x,
            DTErrors.WarningPagedefsFileNotFound.GetMessage( Path.GetFileNameWithoutExtension( pageDefFilePath ), pageDefFilePath ) );
        // Any failure to load, whether a missing file or malformed XML, is only logged as a
        // warning and leaves the PageDef invalid.
        doc = null;
      }

      if ( doc == null )
      {
        m_isValid = false;
        return m_isValid;
      }
      return Load( doc );
    }

    private bool Load( XmlDocument doc )
    {
      try
      {
        XmlElement elemPageDef = doc.DocumentElement;
        // The root's local name must be pageDefinition in any letter case. Otherwise the
        // XmlException is caught below, reported through MsgUtils.ReportError, and the PageDef is
        // marked invalid.
        if ( elemPageDef == null || !( elemPageDef.LocalName.ToLower().Equals( ElementPageDefLowercase ) ) )
        {
          throw new XmlException( DTErrors.ErrorPagedefsMissingRoot.GetMessage( doc.BaseURI ) );
        }

        XmlNodeList childNodes = elemPageDef.ChildNodes;
        // This return happens before m_isValid is set, so it stays false: a root with no children
        // makes the PageDef invalid without any report.
        if ( childNodes == null || childNodes.Count < 1 )
        {
          // Ignore, don't throw an exception for a page definition that has no children.
          return false;
        }

        // Passed to the builders only for use in their messages.
        string pageDefFileName = doc.BaseURI;

        foreach ( XmlNode childNode in childNodes )
        {
          if ( childNode == null )
          {
            continue;
          }
          switch ( childNode.LocalName.ToLower() )
          {
            // Executables are recognized but not read, and any other child element is skipped
            // without a message.
            case ElementExecutablesLowercase:
              break;
            case ElementBindingsLowercase:
              CreateBindingsList( childNode, pageDefFileName );
              break;
            case ElementParametersLowercase:
              CreateParametersList( childNode, pageDefFileName );
              break;
          }
        }

        // If we're here, we have a valid page def.
        m_isValid = true;
      }
      catch ( Exception x )
      {
        // An exception from a builder also lands here. Bindings and parameters added before it
        // stay in the lists, even though IsValid is false.
        MsgUtils.ReportError( x );
        m_isValid = false;
      }
      return m_isValid;
    }

    private bool CreateBindingsList( XmlNode bindingsNode, string pageDefName )
    {
      XmlNodeList bindingsNodes = bindingsNode.ChildNodes;
      if ( bindingsNodes == null || bindingsNodes.Count < 1 )
      {
        // Ignore, don't throw an exception for a page definition that has no children.
        return false;
      }

      // Find the bindings we need to have here and also the ones we want optimally.
      foreach ( XmlNode node in bindingsNodes )
      {
        if ( node == null )
        {
          continue;
        }
        string nodeName = node.LocalName.ToLower();
        PageDefBinding binding = null;
        // Element names map to binding classes: action and methodAction share one class, as do
        // list and navigationList. Table elements create no binding in this method.
        switch ( nodeName )
        {
          case PageDefBindingTypeLowercaseAttributeValues:
            binding = new PageDefBindingAttributeValues( this, node );
            break;
          case PageDefBindingTypeLowercaseList:
          case PageDefBindingTypeLowercaseNavigationList:
            binding = new PageDefBindingList( this, node );
            break;
          case PageDefBindingTypeLowercaseMethodAction:
          case PageDefBindingTypeLowercaseAction:
            binding = new PageDefBindingAction( this, node );
            break;
          case PageDefBindingTypeLowercaseTree:
            binding = new PageDefBindingTree( this, node );
            break;
          case PageDefBindingTypeLowercaseTable:
          case PageDefBindingTypeLowercaseButton:
          // #comment is the LocalName of XML comment nodes, so comments among the bindings land
          // here instead of triggering the warning below.
          case PageDefBindingTypeLowercaseComment:
          case PageDefBindingTypeLowercaseGraph:
          case PageDefBindingTypeLowercaseListOfValues:
            // Known types that are not loaded.
            break;
          default:
            // We should not get here.
            string msg = DTErrors.ErrorAuthoringPaneBadbindingType.GetMessage(
                nodeName, pageDefName );
            MsgUtils.ReportWarning( msg );
            break;
        }
        if ( binding != null )
        {
          // A binding with no Id is dropped and is logged only when verbose logging is on;
          // FindBinding depends on every kept binding having an Id.
          if ( binding.Id != null )
          {
            m_bindingsList.Add( binding );
            continue;
          }
          else if ( Logger.CommonLogger.IsVerbose )
          {
            string msg = string.Format( "PageDef.CreateBindingsList: ignored binding of type '{0}' with no Id in pagedef '{1}'.", nodeName, pageDefName );
            Logger.CommonLogger.LogVerbose( msg );
          }
        }
      }

      // True only means the element had children, not that any binding was kept; the caller
      // ignores the result.
      return true;
    }

    private bool CreateParametersList( XmlNode parametersNode, string pageDefName )
    {
      XmlNodeList parameterNodes = parametersNode.ChildNodes;
      if ( parameterNodes == null || parameterNodes.Count == 0 )
      {
        return false;
      }

      // Collect the parameter elements.
      foreach ( XmlNode node in parameterNodes )
      {
        if ( node == null )
        {
          continue;
        }
        string nodeName = node.LocalName.ToLower();
        // Only parameter elements are read; other children, comments included, are logged
        // verbosely and skipped.
        if ( !( nodeName.Equals( ElementParameterLowercase ) ) )
        {
          Logger.CommonLogger.LogVerbose( "PageDef.CreateParametersList: ignoring element: " + nodeName );
          continue;
        }
        PageDefParameter parameter = new PageDefParameter( this, node );
        // Parameters without an Id are dropped, the same way as bindings.
        if ( parameter.Id != null )
        {
          m_parametersList.Add( parameter );
          continue;
        }
        else if ( Logger.CommonLogger.IsVerbose )
        {
          string msg = string.Format( "PageDef.CreateParametersList: ignored binding of type '{0}' with no Id in pagedef '{1}'.", nodeName, pageDefName );
          Logger.CommonLogger.LogVerbose( msg );
        }
      }

      return true;
    }
    #endregion


    #region Internal Methods

    internal static void ReportWarning( PageDefFile pdf )
    {
      string msg;
      // When pdf.PageDef equals the fixed text [no page definition selected], the not-selected
      // warning is used. Anything else gets the not-found warning, with the name filled in through
      // StringHelper.SafeFormat.
      if ( "[no page definition selected]".Equals( pdf.PageDef ) )
      {
        // Invalid page def file name
        msg = DTErrors.WarningPagedefsFileNotSelected.Text;
      }
      else
      {
        // Not found page def name.
        msg = StringHelper.SafeFormat( DTErrors.PageDefNotFoundWarning.Text, pdf.PageDef );
      }
      MsgUtils.ReportWarning( msg );
    }
    #endregion
  }
}
