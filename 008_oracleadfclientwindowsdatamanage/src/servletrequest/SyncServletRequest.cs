/*
 * Base for requests sent to the sync servlet. A subclass supplies InternalCallSyncServlet and the
 * request and response version strings, and callers go through CallSyncServlet. Each attempt
 * closes the shared SyncRequest's response whether it succeeded or failed, and a failure whose
 * exception chain holds a listed web or socket status is tried once more. Response versions are
 * checked by VerifyResponseVersion, which throws VersionMismatchException when the found string
 * does not match ResponseVersion.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.res;
using System.Net;
using System.Net.Sockets;

namespace oracle.adf.client.windows.datamanager.servletrequest
{
    internal abstract class SyncServletRequest
    {
        private SyncRequest m_request;

        internal abstract object InternalCallSyncServlet();

        protected abstract string RequestVersion
        {
            get;
        }

        protected abstract string ResponseVersion
        {
            get;
        }

        /// <summary>
        /// Private parameterless constructor, which forces subclasses through the constructor that
        /// takes a SyncRequest.
        /// </summary>
        private SyncServletRequest() : base() { }

        protected SyncServletRequest(SyncRequest request)
        {
            m_request = request;
        }

        protected SyncRequest SyncRequest
        {
            get
            {
                return m_request;
            }
        }

        /// <summary>
        /// Walks the InnerException chain. For example, an outer exception of another type that
        /// wraps a SocketException with ConnectionReset returns true at the second level; the walk
        /// returns false once the chain runs out.
        /// </summary>
        private static bool IsRetryException(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }

            WebException webEx = ex as WebException;
            SocketException socEx = ex as SocketException;

            if (null != webEx)
            {
                WebExceptionStatus status = (webEx).Status;
                switch (status)
                {
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.Timeout:
                        Logger.CommonLogger.LogVerbose("found retry-able status: {0}", (webEx).Status);
                        return true;
                    case System.Net.WebExceptionStatus.Pending:
                    default:
                        Logger.CommonLogger.LogVerbose("did not find retry-able status: {0}", (webEx).Status);
                        break;
                }
            }
            else if (null != socEx)
            {
                SocketError socet = (socEx).SocketErrorCode;
                switch (socet)
                {
                    case System.Net.Sockets.SocketError.NetworkReset:
                    case System.Net.Sockets.SocketError.ConnectionAborted:
                    case System.Net.Sockets.SocketError.ConnectionReset:
                    case System.Net.Sockets.SocketError.TimedOut:
                    case System.Net.Sockets.SocketError.TryAgain:
                        Logger.CommonLogger.LogVerbose("found retry-able error: {0}", (socEx).SocketErrorCode);
                        return true;
                    default:
                        Logger.CommonLogger.LogVerbose("did not find retry-able error: {0}", (socEx).SocketErrorCode);
                        break;
                }
            }
            // Also reached after a web or socket status that is not listed, so a retryable cause
            // nested inside either still counts.
            return SyncServletRequest.IsRetryException(ex.InnerException);
        }

        /// <summary>
        /// retry=true allows one extra attempt. The recursive call passes false, so at most two
        /// attempts are made and a second failure is rethrown.
        /// </summary>
        internal object CallSyncServlet(bool retry)
        {
            // schemaText stays null unless verbose logging is on; the finally block still passes
            // it to LogVerbose.
            string schemaText = null;
            string resultText = null;
            object result;

            // Optimization - only create log statement if the log would be written out.
            if (Logger.CommonLogger.IsVerbose)
            {
                schemaText = GetType().Name;
                Logger.CommonLogger.LogVerbose("calling sync servlet, schema: {0} for {1}; retry: {2}", "6", schemaText, retry);
            }
            try
            {
                result = InternalCallSyncServlet();
                SyncRequest.CloseResponse(false);
                resultText = "ok";
            }
            catch (Exception e)
            {
                resultText = "fail";
                // The response is closed before deciding whether to retry, so the retry starts
                // without the failed attempt's response still open.
                SyncRequest.CloseResponse(false);
                if (retry && SyncServletRequest.IsRetryException(e) == true)
                {
                    // The retry's own finally logs its result first, then this frame's finally
                    // logs "fail", so a recovered call leaves both lines in the log.
                    return CallSyncServlet(false);
                }
                else
                {
                    // Not a retry exception, re-throw original exception
                    throw;
                }
            }
            finally
            {
                Logger.CommonLogger.LogVerbose("{0} result: {1}", schemaText, resultText);
            }
            return result;
        }


        internal object CallSyncServlet()
        {
            return CallSyncServlet(true);
        }

        internal void VerifyResponseVersion(string foundVer)
        {
            if ((IsResponseVersionCompatible(foundVer) == false))
            {
                // Thrown only when IsResponseVersionCompatible, which a subclass may override,
                // returns false.
                throw new DataManagerErrors.VersionMismatchException(GetType().Name, foundVer, ResponseVersion);
            }
        }

        // Null values match each other.  Otherwise, ignoring case.
        internal virtual bool IsResponseVersionCompatible(string foundVer)
        {
            // Examples: "1.2" against "1.2" matches, "ABC" against "abc" matches, null against
            // "1.2" fails, and a found "1.2" against a null expected value also fails because
            // Equals(null) is false.
            string expectedVer = ResponseVersion;
            if ((null == foundVer) && (null == expectedVer))
            {
                return true;
            }
            else if ((null != foundVer) && foundVer.Equals(expectedVer, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
