using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// Common place for defining all the xml constants.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
    [SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification="we're okay with this ref type being extendable")]
    static class XmlConstants
    {
        #region DIException type naming conventions

        /// <summary>
        /// An Exception received in the DIException content if and sync failed due to 
        /// the user session being unavailable - Probably session timed out.
        /// </summary>
        public const string ExceptionUserSessionUnavailable =
            "oracle.adf.desktopintegration.exception.UserSessionUnavailable";

        /// <summary>
        /// An Exception received in the DIException content if the number of rows
        /// fetched goes over the rowLimit and the clients disallows this image
        /// </summary>
        public const string ExceptionRowLimitExceeded =
            "oracle.adf.desktopintegration.exception.RowLimitExceeded";

        /// <summary>
        /// An Exception received in the DIException contnet when the requested ResourceBundle is 
        /// not found on the server
        /// </summary>
        public const string ExceptionMissingResourceBundle =
            "oracle.adf.desktopintegration.exception.MissingResourceBundleException";

        /// <summary>
        /// An Exception received in the DIException content when a user made changes
        /// across multiple sessions.
        /// </summary>
        public const string ExceptionUserSessionHasChanged =
            "oracle.adf.desktopintegration.exception.UserSessionHasChangedException";

        /// <summary>
        /// An Exception received in the DIException content when the client and
        /// server versions do not match.
        /// </summary>
        internal const string VersionMismatchExceptionType =
            "oracle.adf.desktopintegration.exception.VersionMismatchException";
        #endregion

        #region Top-level XML element and attribute naming conventions

        /// <summary>
        /// Specifies the type of XML doc fed by server to client to indicate how it should be interpretted. 
        /// </summary>
        public const string XmlContentTypeMetadata = "metadata";

        /// <summary>
        /// Used to indicate that data payload contains all rows, and should be interpretted as if client did not request subsetting rows.
        /// </summary>
        public const string XmlContentTypeData = "data";

        /// <summary>
        /// Used to indicate that data payload contains only changed rows, and should be interpretted as if client did not request subsetting rows.
        /// </summary>
        public const string XmlContentTypeChangedData = "changedData";

        /// <summary>
        /// Used to indicate that data payload contains requested ListData but no data.
        /// </summary>
        public const string XmlContentTypeListData = "listData";

        #endregion


        #region Element names in common DI metadata and data formats

        /// <summary>
        /// Represents the binding container.
        /// </summary>
        public const string XmlElementBindingContainer = "BindingContainer";

        /// <summary>
        /// Represents list.
        /// </summary>
        public const string XmlElementList = "List";
        
        /// <summary>
        /// Represents NullValue.
        /// </summary>
        public const string XmlElementNullValue = "NullValue";

        /// <summary>
        /// Represents item.
        /// </summary>
        public const string XmlElementItem = "Item";

        /// <summary>
        /// Represents a Table.
        /// </summary>
        public const string XmlElementTable = "Table";

        /// <summary>
        /// Represents a Row.
        /// </summary>
        public const string XmlElementRow = "Row";
        
        /// <summary>
        /// Represents a Tree.
        /// </summary>
        public const string XmlElementTree = "Tree";
        
        /// <summary>
        /// Represents a TreeNode.
        /// </summary>
        public const string XmlElementTreeNode = "TreeNode";

        /// <summary>
        /// Represents a Region.
        /// </summary>
        public const string XmlElementRegion = "Region";

        /// <summary>
        /// Represents element "SourceAttributes".
        /// </summary>
        public const string XmlElementSourceAttributes = "SourceAttributes";

        /// <summary>
        /// Represents a Attributes.
        /// </summary>
        public const string XmlElementAttributes = "Attributes";

        /// <summary>
        /// Represents a Attribute.
        /// </summary>
        public const string XmlElementAttribute = "Attribute";

        /// <summary>
        /// Represents a Action.
        /// </summary>
        public const string XmlElementAction = "Action";

        /// <summary>
        /// Represents a Exception.
        /// </summary>
        public const string XmlElementException = "Exception";

        /// <summary>
        /// Represents a JavaThrowable.
        /// </summary>
        public const string XmlElementJavaThrowable = "JavaThrowable";

        /// <summary>
        /// Represents a JavaJboException.
        /// </summary>
        public const string XmlElementJavaJboException = "JavaJboException";

        /// <summary>
        /// Represents a ResourceBundle.
        /// </summary>
        public const string XmlElementResourceBundle = "ResourceBundle";

        /// <summary>
        /// Represents element "SessionStatusAction".
        /// </summary>
        public const string XmlElementSessionStatusAction = "SessionStatusAction";

        /// <summary>
        /// Represents element SessionStatus.
        /// </summary>
        public const string XmlElementSessionStatus = "SessionStatus";

        /// <summary>
        /// Represents element "SessionInfo".
        /// </summary>
        public const string XmlElementSessionInfo = "SessionInfo";

        /// <summary>
        /// Represents element "ServerInfo".
        /// </summary>
        public const string XmlElementServerInfo = "ServerInfo";

        /// <summary>
        /// Represents element "SessionInfoInfo".
        /// No longer used mixed case, now is "Info".
        /// </summary>
        [Obsolete("use XmlElementInfo")]
        public const string XmlElementSessionInfoInfo = "Info";

        /// <summary>
        /// Represents element "Info".
        /// </summary>
        public const string XmlElementInfo = "Info";
        
        /// <summary>
        /// Represents element "Parameter".
        /// </summary>
        public const string XmlElementParameter = "Parameter";

        /// <summary>
        /// Represents element "Variables".
        /// </summary>
        public const string XmlElementVariables = "Variables";

        
        /// <summary>
        /// Represents element "DIServletRequest".
        /// </summary>
        public const string XmlElementDIServletRequest = "DIServletRequest";

        /// <summary>
        /// Represents element "DIServletResponse".
        /// </summary>
        public const string XmlElementDIServletResponse = "DIServletResponse";

        /// <summary>
        /// Represents element "GetResourceBundleRequest".
        /// </summary>
        public const string XmlElementGetResourceBundleRequest = "GetResourceBundleRequest";

        /// <summary>
        /// Represents element "GetResourceBundleResponse".
        /// </summary>
        public const string XmlElementGetResourceBundleResponse = "GetResourceBundleResponse";

        /// <summary>
        /// Represents element "SessionStatusRequest".
        /// </summary>
        public const string XmlElementSessionStatusRequest = "SessionStatusRequest";

        /// <summary>
        /// Represents element "SessionStatusResponse".
        /// </summary>
        public const string XmlElementSessionStatusResponse = "SessionStatusResponse";

        /// <summary>
        /// Represents element "SyncModelRequest".
        /// </summary>
        public const string XmlElementSyncModelRequest = "SyncModelRequest";

        /// <summary>
        /// Represents element "SyncModelResponse".
        /// </summary>
        public const string XmlElementSyncModelResponse = "SyncModelResponse";

        /// <summary>
        /// Represents element "MultiSyncModelRequest".
        /// </summary>
        public const string XmlElementMultiSyncModelRequest = "MultiSyncModelRequest";

        /// <summary>
        /// Represents element "MultiSyncModelResponse".
        /// </summary>
        public const string XmlElementMultiSyncModelResponse = "MultiSyncModelResponse";

        /// <summary>
        /// Represents element "EncodeURLRequest".
        /// </summary>
        public const string XmlElementEncodeURLRequest = "EncodeURLRequest";

        /// <summary>
        /// Represents element "EncodeURLResponse".
        /// </summary>
        public const string XmlElementEncodeURLResponse = "EncodeURLResponse";

        /// <summary>
        /// Represents element "DCFrameRequest".
        /// </summary>
        public const string XmlElementDCFrameRequest = "DCFrameRequest";

        /// <summary>
        /// Represents element "DCFrameResponse".
        /// </summary>
        public const string XmlElementDCFrameResponse = "DCFrameResponse";

        /// <summary>
        /// Represents element "GetBCListDataRequest".
        /// </summary>
        public const string XmlElementGetBCListDataRequest = "GetBCListDataRequest";

        /// <summary>
        /// Represents element "GetBCListDataResponse".
        /// </summary>
        public const string XmlElementGetBCListDataResponse = "GetBCListDataResponse";

        /// <summary>
        /// Represents element "TamperCheckRequest".
        /// </summary>
        public const string XmlElementTamperingCheckRequest = "TamperCheckRequest";

        /// <summary>
        /// Represents element "TamperCheckResponse".
        /// </summary>
        public const string XmlElementTamperingCheckResponse = "TamperCheckResponse";
        
        /// <summary>
        /// Represents element "ClientId".
        /// </summary>
        public const string XmlElementClientId = "ClientId";
        
        /// <summary>
        /// Represents element "HashValue".
        /// </summary>
        public const string XmlElementHashValue = "HashValue";

        /// <summary>
        /// Represents element "Client".
        /// </summary>
        public const string XmlElementClient = "Client";

        /// <summary>
        /// Represents element "WebPageURL".
        /// </summary>
        public const string XmlElementWebPageURL = "WebPageURL";
        
        /// <summary>
        /// Represents element "EncodedURL".
        /// </summary>
        public const string XmlElementEncodedURL = "EncodedURL";
        
        /// <summary>
        /// Represents element "ChangeIndicator".
        /// </summary>
        public const string XmlElementChangeIndicator = "ChangeIndicator";

        /// <summary>
        /// Represents the Client Type.
        /// </summary>
        public const string XmlAttributeClientType = "Type";

        #endregion Element names in common DI metadata and data formats


        #region exception element naming convention

        /// <summary>
        /// Represents element "DIException".
        /// </summary>
        public const string XmlElementDIException = "DIException";

        /// <summary>
        /// Represents element "Text".
        /// </summary>
        public const string XmlElementExceptionText = "Text";

        /// <summary>
        /// Represents element "Details".
        /// </summary>
        public const string XmlElementExceptionDetails = "Details";

        /// <summary>
        /// Represents the message that can be displayed to the user. Intended to be 
        /// short and user-friendly. May be composed of an exception class name and a short message, or may
        /// be a translated error string intended for users. This will be used as a one-
        /// line summary message for the exception. This message will be the built-in, 
        /// free-flowing message carried by the exception, stripped of carriage return 
        /// and line feed, unless a display message is present on the exception.
        /// </summary>
        public const string XmlElementExceptionDisplayMessage = "DisplayMessage";

        /// <summary>
        /// Represents the message that can be
        /// viewed by the user. Intended to be more descriptive than the display message.
        /// </summary>
        public const string XmlElementExceptionDisplayMessageDetails = "DisplayMessageDetails";

        /// <summary>
        /// Represents element "Cause".
        /// </summary>
        public const string XmlElementThrowableCause = "Cause";

        /// <summary>
        /// Represents element "PositionByAttribute".
        /// </summary>
        public const string XmlElementPositionByAttribute = "PositionByAttribute";

        #endregion


        #region attribute naming conventions

        /// <summary>
        /// Represents the attribute "datatype".
        /// </summary>
        public const string XmlAttributeDatatype = "datatype";

        /// <summary>
        /// Represents the attribute "id".
        /// </summary>
        public const string XmlAttributeId = "id";

        /// <summary>
        /// Represents the attribute "label".
        /// </summary>
        public const string XmlAttributeLabel = "label";

        /// <summary>
        /// Represents the attribute "mandatory".
        /// </summary>
        public const string XmlAttributeMandatory = "mandatory";

        /// <summary>
        /// Represents the attribute "format".
        /// </summary>
        public const string XmlAttributeFormat = "format";

        /// <summary>
        /// Represents the attribute "enabled".
        /// </summary>
        public const string XmlAttributeEnabled = "enabled";

        /// <summary>
        /// Represents the attribute "expr".
        /// </summary>
        public const string XmlAttributeExpression = "expr";

        /// <summary>
        /// Represents the attribute "currentRow".
        /// </summary>
        public const string XmlAttributeCurrentRow = "currentRow";

        /// <summary>
        /// Represents the attribute "rowCount".
        /// </summary>
        public const string XmlAttributeRowCount = "rowCount";

        /// <summary>
        /// Represents the attribute "hasNullValue".
        /// </summary>
        public const string XmlAttributeHasNullValue = "hasNullValue";

        /// <summary>
        /// Represents the attribute "contentType".
        /// </summary>
        public const string XmlAttributeContentType = "contentType";

        /// <summary>
        /// Represents the attribute "returnContentType".
        /// </summary>
        public const string XmlAttributeReturnContentType = "returnContentType";

        /// <summary>
        /// Represents the attribute "type".
        /// </summary>
        public const string XmlAttributeType = "type";

        /// <summary>
        /// Represents the attribute "matchPrefix".
        /// </summary>
        public const string XmlAttributeMatchPrefix = "matchPrefix";

        /// <summary>
        /// Represents the attribute "className".
        /// </summary>
        public const string XmlAttributeClassName = "className";

        /// <summary>
        /// Represents the attribute "rowLimit".
        /// </summary>
        public const string XmlAttributeRowLimit = "rowLimit";

        /// <summary>
        /// Represents the attribute "returnRowsWhenLimitExceeded".
        /// </summary>
        public const string XmlAttributeReturnRowsWhenLimitExceeded = "returnRowsWhenLimitExceeded";

        /// <summary>
        /// Represents the attribute "action".
        /// </summary>
        public const string XmlAttributeAction = "action";

        /// <summary>
        /// Represents the attribute "rowKey".
        /// </summary>
        public const string XmlAttributeRowKey = "rowKey";

        /// <summary>
        /// Represents the attribute "errorCode".
        /// </summary>
        public const string XmlAttributeErrorCode = "errorCode";

        /// <summary>
        /// Represents the attribute "prefix".
        /// </summary>
        public const string XmlAttributeErrorPrefix = "prefix";

        /// <summary>
        /// Represents the attribute "severity".
        /// For toplevel server error, this is used to indicate whether a warning exists
        /// </summary>
        public const string XmlAttributeErrorSeverity = "severity";

        /// <summary>
        /// Represents the attribute "attributeId".
        /// </summary>
        public const string XmlAttributeErrorAttributeId = "attributeId";

        /// <summary>
        /// Represents the attribute "handlerExists".
        /// For toplevel server error, this is is used to indicate a clean up handler exists
        /// </summary>
        public const string XmlAttributeErrorHandlerExists = "handlerExists";

        /// <summary>
        /// Represents the attribute "nullMessage".
        /// </summary>
        public const string XmlAttributeErrorNullMessage = "nullMessage";

        /// <summary>
        /// Represents the attribute "abortOnFail".
        /// </summary>
        public const string XmlAttributeAbortOnFail = "abortOnFail";

        /// <summary>
        /// Represents the attribute "hasLov".
        /// </summary>
        public const string XmlAttributeHasLov = "hasLov";

        /// <summary>
        /// Represents the attribute "displayable".
        /// </summary>
        public const string XmlAttributeDisplayable = "displayable";

        /// <summary>
        /// Represents the attribute "updateable".
        /// </summary>
        public const string XmlAttributeUpdateableFlag = "updateable";

        /// <summary>
        /// Represents the attribute "rowIndexHint".
        /// </summary>
        public const string XmlAttributeRowIndexHint = "rowIndexHint";

        /// <summary>
        /// Represents the attribute "ctrlType".
        /// </summary>
        public const string XmlAttributeCtrlType = "ctrlType";

        /// <summary>
        /// Represents the attribute "dependsOnListId".
        /// </summary>
        public const string XmlAttributeDependsOnListId = "dependsOnListId";

        /// <summary>
        /// Represents the "version" attribute name in DIServletRequest.
        /// </summary>
        public const string XmlAttributeRequestVersion = "version";

        /// <summary>
        /// Represents the "method" attribute name in DIServletRequest.
        /// </summary>
        public const string XmlAttributeRequestMethod = "method";

        /// <summary>
        /// Represents the "version" attribute name in DIServletResponse.
        /// </summary>
        public const string XmlAttributeResponseVersion = "version";

        /// <summary>
        /// Represents the "status" attribute name in DIServletResponse.
        /// </summary>
        public const string XmlAttributeResponseStatus = "status";

        /// <summary>
        /// Represents the results element.
        /// </summary>
        public const string XmlElementMetadataResult = "Result";

        /// <summary>
        /// Represents the "version" name in DesktopIntegrationRequest.
        /// </summary>
        public const string XmlAttributeVersion = "version";

        /// <summary>
        /// Represents the "name" attribute of element "Info".
        /// </summary>
        [Obsolete("use XmlAttributeInfoName")]
        public const string XmlAttributeSessionInfoName = "name";

        /// <summary>
        /// Represents the "name" attribute of element "Info".
        /// </summary>
        public const string XmlAttributeInfoName = "name";

        /// <summary>
        /// Represents the "type" attribute of element "Info".
        /// </summary>
        public const string XmlAttributeInfoType = "type";
        
        /// <summary>
        /// Represents the value of type expected for session info of type string.
        /// </summary>
        public const string InfoTypeStr = "string";

        /// <summary>
        /// Represents the value of type expected for session info of type int.
        /// </summary>
        public const string InfoTypeInt = "int";

        /// <summary>
        /// Represents the value of type expected for session info of type bool.
        /// </summary>
        public const string InfoTypeBool = "bool";

        /// <summary>
        /// Represents attribute "useSavepoint".
        /// </summary>
        public const string XmlAttributeUseSavepoint = "useSavepoint";

        #endregion
    }
}
