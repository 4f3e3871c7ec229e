/*
 * Defines the data manager's numbered errors as nested types of one static class, each pairing a
 * fixed code with a text read from DataManagerErrorResources. Types thrown as exceptions derive
 * from XmrException and pass it the code, the text, an optional inner exception and, where they
 * declare them, format arguments. Their parameterless or args-only constructors chain to the
 * inner-exception overload with a null inner. Types used only for messages are static classes that
 * build a string from the code, a colon and a space, and the text, formatting any arguments
 * through StringHelper.SafeFormat. Key holds the name of the resource property each type reads.
 */
using System;
using oracle.adf.client.windows.common;

#pragma warning disable 1591

namespace oracle.adf.client.windows.datamanager.res
{
    /// <summary>
    /// Static container, so callers reach each error as a nested type, for example
    /// DataManagerErrors.VersionMismatchException in SyncServletRequest.
    /// </summary>
    public static class DataManagerErrors
    {
        /// <summary>
        /// Error with no format arguments. The text goes to the base unformatted, and the only
        /// optional piece is the inner exception, which the parameterless constructor sets to null.
        /// </summary>
        public sealed class CtxRemoteServletCallInProgressException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00100";
            internal const string Key = "ErrorCtxRemoteServletCallInProgress";
            /// <summary>
            /// Text is a property, not a constant, so each construction reads the value from
            /// DataManagerErrorResources at that moment rather than one fixed when the class was
            /// loaded.
            /// </summary>
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorCtxRemoteServletCallInProgress;
                }
            }
            /// <summary>
            /// Chaining through this(null) keeps a single base call per class, so the code and text
            /// are supplied in one place.
            /// </summary>
            public CtxRemoteServletCallInProgressException()
                    : this(null)
            {
            }
            public CtxRemoteServletCallInProgressException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Takes format arguments. Because the second constructor's first parameter is Exception,
        /// calling this type's constructor with a lone exception binds that exception as the inner
        /// exception with no arguments, not as a format argument.
        /// </summary>
        public sealed class AttrUnexpectedValueInMdException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00101";
            internal const string Key = "ErrorAttrUnexpectedValueInMd";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorAttrUnexpectedValueInMd;
                }
            }
            /// <summary>
            /// Passes null as the inner exception and forwards the argument array unchanged; for
            /// example, ("a", 3) reaches the base as a two-element array.
            /// </summary>
            public AttrUnexpectedValueInMdException(params object[] args)
                    : this(null, args)
            {
            }
            public AttrUnexpectedValueInMdException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments, using code 00103 and the same constructor pair as the
        /// first type in this class.
        /// </summary>
        public sealed class BcStartElemNotFoundException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00103";
            internal const string Key = "ErrorBcStartElemNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorBcStartElemNotFound;
                }
            }
            public BcStartElemNotFoundException()
                    : this(null)
            {
            }
            public BcStartElemNotFoundException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Not an exception: it only produces a message string for the caller to use.
        /// GetMessage("x") returns the code, then ": ", then Text formatted with "x" by SafeFormat.
        /// </summary>
        internal static class ErrorInvalidChildElement
        {
            internal const string Code = "ADFDI-00105";
            internal const string Key = "ErrorInvalidChildElement";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorInvalidChildElement;
                }
            }
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Format-argument error. A call with no arguments passes a zero-length array, not null,
        /// because an empty params list yields an empty array.
        /// </summary>
        public sealed class MissingEndElementException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00106";
            internal const string Key = "ErrorMissingEndElement";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorMissingEndElement;
                }
            }
            public MissingEndElementException(params object[] args)
                    : this(null, args)
            {
            }
            public MissingEndElementException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments. Its Key and resource property lack the Error prefix that
        /// most other types use, but the two still match each other.
        /// </summary>
        public sealed class RowLimitExceededException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00107";
            internal const string Key = "RowLimitExceeded";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.RowLimitExceeded;
                }
            }
            public RowLimitExceededException()
                    : this(null)
            {
            }
            public RowLimitExceededException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Thrown with only an optional inner exception; the message is the resource text as it
        /// stands.
        /// </summary>
        public sealed class UserSessionRequiredException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00108";
            internal const string Key = "UserSessionRequired";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.UserSessionRequired;
                }
            }
            public UserSessionRequiredException()
                    : this(null)
            {
            }
            public UserSessionRequiredException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments; Key names the resource property that Text reads.
        /// </summary>
        public sealed class InvalidGetresourcebundleResponseException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00109";
            internal const string Key = "ErrorInvalidGetresourcebundleResponse";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorInvalidGetresourcebundleResponse;
                }
            }
            public InvalidGetresourcebundleResponseException()
                    : this(null)
            {
            }
            public InvalidGetresourcebundleResponseException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Format-argument error. The arguments are handed to XmrException alongside Text, and this
        /// class does no formatting itself.
        /// </summary>
        public sealed class UnexpectedEmptyElementException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00110";
            internal const string Key = "ErrorUnexpectedEmptyElement";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorUnexpectedEmptyElement;
                }
            }
            public UnexpectedEmptyElementException(params object[] args)
                    : this(null, args)
            {
            }
            public UnexpectedEmptyElementException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Message-only type without arguments. Message is just the code, ": " and Text, so no
        /// formatting is applied even if Text contains braces.
        /// </summary>
        internal static class ErrorCannotCreateRequestObj
        {
            internal const string Code = "ADFDI-00111";
            internal const string Key = "ErrorCannotCreateRequestObj";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorCannotCreateRequestObj;
                }
            }
            internal static string Message
            {
                get
                {
                    return Code + ": " + Text;
                }
            }
        }

        /// <summary>
        /// Message-only type with code 00113. Message is rebuilt on every read instead of being
        /// stored.
        /// </summary>
        internal static class ErrorCannotGetRequestStream
        {
            internal const string Code = "ADFDI-00113";
            internal const string Key = "ErrorCannotGetRequestStream";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorCannotGetRequestStream;
                }
            }
            internal static string Message
            {
                get
                {
                    return Code + ": " + Text;
                }
            }
        }

        /// <summary>
        /// Message-only type with code 00112, built the same way as the two types above it.
        /// </summary>
        internal static class ErrorCannotCreateXmltextwriter
        {
            internal const string Code = "ADFDI-00112";
            internal const string Key = "ErrorCannotCreateXmltextwriter";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorCannotCreateXmltextwriter;
                }
            }
            internal static string Message
            {
                get
                {
                    return Code + ": " + Text;
                }
            }
        }

        /// <summary>
        /// Format-argument error. A lone Exception argument becomes the inner exception, so to
        /// report an exception object as a format argument, call the two-parameter form with a null
        /// inner.
        /// </summary>
        public sealed class UnrecognizedServletResponseAttributeException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00114";
            internal const string Key = "ErrorUnrecognizedServletResponseAttribute";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorUnrecognizedServletResponseAttribute;
                }
            }
            public UnrecognizedServletResponseAttributeException(params object[] args)
                    : this(null, args)
            {
            }
            public UnrecognizedServletResponseAttributeException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error whose Key and resource property carry no Error prefix.
        /// </summary>
        public sealed class UnexpectedResponseElemTypeException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00115";
            internal const string Key = "UnexpectedResponseElemType";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.UnexpectedResponseElemType;
                }
            }
            public UnexpectedResponseElemTypeException(params object[] args)
                    : this(null, args)
            {
            }
            public UnexpectedResponseElemTypeException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments. With a null inner it carries only the code and the
        /// resource text.
        /// </summary>
        public sealed class UnexpectedEndOfResponseException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00116";
            internal const string Key = "ErrorUnexpectedEndOfResponse";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorUnexpectedEndOfResponse;
                }
            }
            public UnexpectedEndOfResponseException()
                    : this(null)
            {
            }
            public UnexpectedEndOfResponseException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Message-only type. Unlike the exception types it throws nothing, so the caller decides
        /// where the code-prefixed string goes.
        /// </summary>
        internal static class ErrorReadingServletResponse
        {
            internal const string Code = "ADFDI-00117";
            internal const string Key = "ErrorReadingServletResponse";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorReadingServletResponse;
                }
            }
            internal static string Message
            {
                get
                {
                    return Code + ": " + Text;
                }
            }
        }

        /// <summary>
        /// Error with no format arguments, raised with an optional inner exception; the
        /// parameterless form is the same as passing null.
        /// </summary>
        public sealed class ReadingErrResponseException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00118";
            internal const string Key = "ErrorReadingErrResponse";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorReadingErrResponse;
                }
            }
            public ReadingErrResponseException()
                    : this(null)
            {
            }
            public ReadingErrResponseException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Format-argument error. The arguments are forwarded unchanged and may be an empty array.
        /// </summary>
        public sealed class ReadingErrBadElemtypeException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00119";
            internal const string Key = "ErrorReadingErrBadElemtype";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorReadingErrBadElemtype;
                }
            }
            public ReadingErrBadElemtypeException(params object[] args)
                    : this(null, args)
            {
            }
            public ReadingErrBadElemtypeException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error with the same constructor pair as ReadingErrBadElemtypeException;
        /// only its code and text differ.
        /// </summary>
        public sealed class ReadingErrBadElemnameException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00120";
            internal const string Key = "ErrorReadingErrBadElemname";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorReadingErrBadElemname;
                }
            }
            public ReadingErrBadElemnameException(params object[] args)
                    : this(null, args)
            {
            }
            public ReadingErrBadElemnameException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error. It starts the run of sequential codes 00121 through 00125 used by
        /// the XML element types that follow.
        /// </summary>
        public sealed class XmlElementTypeNotFoundException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00121";
            internal const string Key = "ErrorXmlElementTypeNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorXmlElementTypeNotFound;
                }
            }
            public XmlElementTypeNotFoundException(params object[] args)
                    : this(null, args)
            {
            }
            public XmlElementTypeNotFoundException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error. Constructing it reads Text once, at the moment the constructor
        /// runs.
        /// </summary>
        public sealed class XmlElementNameNotFoundException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00122";
            internal const string Key = "ErrorXmlElementNameNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorXmlElementNameNotFound;
                }
            }
            public XmlElementNameNotFoundException(params object[] args)
                    : this(null, args)
            {
            }
            public XmlElementNameNotFoundException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error that pairs with XmlElementTypeNotFoundException, with the next
        /// code and its own resource text.
        /// </summary>
        public sealed class XmlEndElementTypeNotFoundException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00123";
            internal const string Key = "ErrorXmlEndElementTypeNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorXmlEndElementTypeNotFound;
                }
            }
            public XmlEndElementTypeNotFoundException(params object[] args)
                    : this(null, args)
            {
            }
            public XmlEndElementTypeNotFoundException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error that pairs with XmlElementNameNotFoundException, with the next
        /// code and its own resource text.
        /// </summary>
        public sealed class XmlEndElementNameNotFoundException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00124";
            internal const string Key = "ErrorXmlEndElementNameNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorXmlEndElementNameNotFound;
                }
            }
            public XmlEndElementNameNotFoundException(params object[] args)
                    : this(null, args)
            {
            }
            public XmlEndElementNameNotFoundException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error and the last of the 00121–00125 run; it takes whatever arguments
        /// the thrower supplies.
        /// </summary>
        public sealed class XmlMissingRequiredAttributeException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00125";
            internal const string Key = "ErrorXmlMissingRequiredAttribute";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorXmlMissingRequiredAttribute;
                }
            }
            public XmlMissingRequiredAttributeException(params object[] args)
                    : this(null, args)
            {
            }
            public XmlMissingRequiredAttributeException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Format-argument error. The class checks no bounds itself; it only carries the values the
        /// thrower passes.
        /// </summary>
        public sealed class RangeRowOutOfBoundsException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00126";
            internal const string Key = "ErrorRangeRowOutOfBounds";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorRangeRowOutOfBounds;
                }
            }
            public RangeRowOutOfBoundsException(params object[] args)
                    : this(null, args)
            {
            }
            public RangeRowOutOfBoundsException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Thrown by SyncServletRequest.VerifyResponseVersion with three arguments, in the order
        /// request type name, found version, expected version.
        /// </summary>
        public sealed class VersionMismatchException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00127";
            internal const string Key = "VersionMismatch";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.VersionMismatch;
                }
            }
            public VersionMismatchException(params object[] args)
                    : this(null, args)
            {
            }
            public VersionMismatchException(Exception inner, params object[] args) :
                     base(Code, Text, inner, args)
            {
            }
        }

        /// <summary>
        /// Message-only type with arguments, marked obsolete. GetMessage formats through SafeFormat
        /// like the other GetMessage types.
        /// </summary>
        [Obsolete]        internal static class ErrorColumnMdNotFound
        {
            internal const string Code = "ADFDI-00128";
            internal const string Key = "ErrorColumnMdNotFound";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorColumnMdNotFound;
                }
            }
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Error with no format arguments, with the same shape as
        /// InvalidGetresourcebundleResponseException.
        /// </summary>
        public sealed class InvalidEncodeurlResponseException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00129";
            internal const string Key = "ErrorInvalidEncodeurlResponse";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorInvalidEncodeurlResponse;
                }
            }
            public InvalidEncodeurlResponseException()
                    : this(null)
            {
            }
            public InvalidEncodeurlResponseException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Message-only type whose Key and resource property start with Warning. It still produces
        /// the same code-prefixed string as the error types.
        /// </summary>
        internal static class WarningResourceBundleSizeExceeded
        {
            internal const string Code = "ADFDI-00130";
            internal const string Key = "WarningResourceBundleSizeExceeded";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.WarningResourceBundleSizeExceeded;
                }
            }
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Error with no format arguments; the parameterless constructor supplies a null inner.
        /// </summary>
        public sealed class ConnectionCanceledException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00131";
            internal const string Key = "ConnectionCanceled";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ConnectionCanceled;
                }
            }
            public ConnectionCanceledException()
                    : this(null)
            {
            }
            public ConnectionCanceledException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Message-only type with arguments, marked obsolete, built the same way as
        /// ErrorColumnMdNotFound.
        /// </summary>
        [Obsolete]        internal static class ErrorWininetFailure
        {
            internal const string Code = "ADFDI-00132";
            internal const string Key = "ErrorWininetFailure";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorWininetFailure;
                }
            }
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Error with no format arguments. Its Key keeps the Error prefix while the class name
        /// drops it.
        /// </summary>
        public sealed class UserSessionHasChangedException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00133";
            internal const string Key = "ErrorUserSessionHasChanged";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorUserSessionHasChanged;
                }
            }
            public UserSessionHasChangedException()
                    : this(null)
            {
            }
            public UserSessionHasChangedException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments that can wrap the underlying exception as its inner
        /// exception.
        /// </summary>
        public sealed class ConnectionFailedException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00134";
            internal const string Key = "ConnectionFailed";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ConnectionFailed;
                }
            }
            public ConnectionFailedException()
                    : this(null)
            {
            }
            public ConnectionFailedException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments; the only optional input is the inner exception.
        /// </summary>
        public sealed class UnexpectedListPositioningException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00135";
            internal const string Key = "ErrorUnexpectedListPositioning";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.ErrorUnexpectedListPositioning;
                }
            }
            public UnexpectedListPositioningException()
                    : this(null)
            {
            }
            public UnexpectedListPositioningException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments, following the same two-constructor pattern as the other
        /// no-argument types.
        /// </summary>
        public sealed class TrustFailureException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00136";
            internal const string Key = "TrustFailure";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.TrustFailure;
                }
            }
            public TrustFailureException()
                    : this(null)
            {
            }
            public TrustFailureException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }

        /// <summary>
        /// Error with no format arguments and code 00137, the highest code defined here.
        /// </summary>
        public sealed class IncompatibleServerException : oracle.adf.client.windows.common.XmrException
        {
            internal const string Code = "ADFDI-00137";
            internal const string Key = "IncompatibleServer";
            internal static string Text
            {
                get
                {
                    return DataManagerErrorResources.IncompatibleServer;
                }
            }
            public IncompatibleServerException()
                    : this(null)
            {
            }
            public IncompatibleServerException(Exception inner) :
                     base(Code, Text, inner)
            {
            }
        }
    }
}
