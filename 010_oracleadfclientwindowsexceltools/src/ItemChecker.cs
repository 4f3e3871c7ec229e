using System;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// This is the base class for type specific checkers for report items.
    /// </summary>
   abstract class ItemChecker
   {
        #region Properties
        /// <summary>
        /// English name.
        /// </summary>
        protected abstract string EnglishName { get; }

        /// <summary>
        /// Localized name.
        /// </summary>
        protected abstract string Name { get; }

        /// <summary>
        /// Performs the check specific to the item.
        /// </summary>
        protected abstract void PerformSpecificCheck();
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ItemChecker() { }
        #endregion

        #region Public methods
        /// <summary>
        /// Performs all the checks and returns the result.
        /// </summary>
        /// <returns>An instance of <c>HealthCheckItem</c>.</returns>
        internal HealthCheckItem DoCheck()
        {
            LogStart();
            InitializeItemResult();
            try
            {
                PerformSpecificCheck();
            }
            catch (Exception ex)
            {
                ProcessAbortedCheckAttempt(ex);
            }
            LogEnd();

            return Item;
        }

        /// <summary>
        /// Indicates if any problems were identified that can be fixed.
        /// </summary>
        internal virtual bool HasFixableProblems
        { get { return false; } }

        /// <summary>
        /// Fix all the the problem realted to item.
        /// </summary>
        internal virtual void FixProblems() { }
        #endregion

        #region Protected methods
        /// <summary>
        /// Writes to log that the item check has started.
        /// </summary>
        protected void LogStart()
        {
            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item {0}", EnglishName);
        }

        /// <summary>
        /// Writes to log that the item check has completed.
        /// </summary>
        protected void LogEnd()
        {
            HealthCheckLogger.Logger.LogToReport("Completed checking item {0}", EnglishName);
        }

        /// <summary>
        /// Report item.
        /// </summary>
        protected HealthCheckItem Item { get; set; }
        
        /// <summary>
        /// Sets similar settings when an item check starts.
        /// </summary>
        protected virtual void InitializeItemResult()
        {
            Item = new HealthCheckItem(
                EnglishName,
                Name,
                HealthCheckResult.Failed,
                string.Empty,
                string.Empty,
                string.Empty);
        }

        /// <summary>
        /// Records the error to log.
        /// </summary>
        /// <param name="ex">Exception occurred while checking.</param>
        protected void ProcessAbortedCheckAttempt(Exception ex)
        {
            Item.Result = HealthCheckResult.Failed;
            Item.Comment = FormResources.ItemCheckAbortedErrorComment;
            Item.EnglishComment = "Check aborted";
            Item.HelpText = FormResources.ItemCheckAbortedErrorHelpText;

            HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking: {0}", EnglishName);
        }

        #endregion
    }
}
