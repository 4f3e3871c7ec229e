/*
 * Runs the headless tasks registered for one dialog automation id once the page in a BrowserForm
 * looks ready. ScheduleHeadlessTasks starts a 100 ms timer only when tasks are registered; each
 * tick, raised on the form's thread, evaluates script to see whether AdfPage exists and whether
 * AdfPage.PAGE.isSynchronizedWithServer() is true. PerformTasks then runs once: it stops and
 * unhooks the timer and hands the form to HeadlessTasksManager. Both waits are capped, so the
 * tasks run anyway after enough ticks. ClearHeadlessTasks drops the registrations and Dispose
 * releases the timer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.browser;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    [ExcludeFromCodeCoverage]
    internal sealed class WebDialogHeadlessTasksScheduler: IDisposable
    {

        private const double PollingInterval = 100;
        /// <summary>
        /// All ticks count toward both caps: with 100 ms ticks, a page that never defines AdfPage
        /// runs its tasks at tick 300, about 30 s, and one that never reports sync runs them at
        /// tick 400, about 40 s.
        /// </summary>
        private const int MaximumElapsedIntervals = 400;
        private const int MaximumIsFacesPageCount = 300;

        private readonly BrowserForm m_browserForm;
        private readonly string m_dialogAutomationId;
        private Timer m_timer;
        private int m_count;
        private bool m_clicksDone;
        private bool m_timeElapsedHooked;
        private bool m_disposed;

        internal WebDialogHeadlessTasksScheduler(BrowserForm browserForm, string dialogAutomationId)
        {
            m_browserForm = browserForm;
            m_dialogAutomationId = dialogAutomationId;
        }

        /// <summary>
        /// Schedules the headless tasks for the webdialog page.
        /// </summary>
        internal void ScheduleHeadlessTasks()
        {
            // With no registered tasks no timer is created, so PerformTasks and UnhookTimeElapsed
            // never touch a null timer through this path.
            if (!HeadlessTasksManager.Instance.HasRegisteredTasks(m_dialogAutomationId))
            {
                return;
            }

            m_count = 0;
            m_timer = new Timer(PollingInterval);
            // Setting the form as SynchronizingObject makes Elapsed run on the form's UI thread,
            // which the WebBrowser document calls need.
            m_timer.SynchronizingObject = m_browserForm;
            m_timer.Elapsed += TimeElapsedHandler;
            m_timeElapsedHooked = true;
            m_timer.Start();
        }

        internal void ClearHeadlessTasks()
        {
            HeadlessTasksManager.Instance.ClearPageHeadlessTasks(m_dialogAutomationId);
        }

        private void TimeElapsedHandler(object sender, ElapsedEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                 // A tick already queued when PerformTasks stopped the timer can still arrive;
                 // this flag keeps the tasks from running twice.
                 if(m_clicksDone)
                 {
                     Logger.CommonLogger.LogVerbose("Headless tasks timer running after headless clicks have been performed.");
                     return;
                 }

                m_count++;

                // typeof never throws, so this probe returns "undefined" until the page script
                // defines AdfPage.
                object result = InvokeJavaScript("typeof AdfPage");

                if (result == null || "undefined".Equals(result.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Logger.CommonLogger.LogVerbose("AdfPage not found after {0} tries.", m_count);

                    // If we have tried MaximumIsFacesPageCount times to find the IsFacesPage helper function, give up and
                    // proceed to perform the headless tasks.
                    if (m_count >= MaximumIsFacesPageCount)
                    {
                        Logger.CommonLogger.LogVerbose("Exceeded number of tries to find AdfPage: {0}", result);
                        PerformTasks();
                    }
                    return;
                }

                // Reached only once AdfPage exists; m_count keeps counting from the first tick, so
                // if AdfPage appears at tick 5, waiting for sync lasts until tick 400 at most.
                result = InvokeJavaScript("AdfPage.PAGE.isSynchronizedWithServer();");

                if (m_count < MaximumElapsedIntervals)
                {
                    // A null result or false means not yet synchronized; anything else counts as
                    // ready.
                    if (result == null || result.Equals(false))
                    {
                        Logger.CommonLogger.LogVerbose("Page is not fully loaded yet after {0} tries. Result: {1}", m_count, result);
                        return;
                    }
                }
                else
                {
                  Logger.CommonLogger.LogVerbose("Could not verify Faces page is fully loaded: {0}", result);
                }

                // if result is true or if it is false but maximum elapsed intervals have been exceeded, proceed in
                // either case.
                PerformTasks();
            });
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                UnhookTimeElapsed();
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
            m_disposed = true;
        }

        private void PerformTasks()
        {
            // Stops and unhooks before running the tasks so no further tick reaches the handler
            // while the tasks act on the page.
            m_timer.Stop();
            UnhookTimeElapsed();
            m_clicksDone = true;
            HeadlessTasksManager.Instance.PerformTasks(m_dialogAutomationId, m_browserForm);
        }

        private object InvokeJavaScript(string jsExpression)
        {
            object[] args = { jsExpression };
            // Evaluates the expression in the page through its global eval and returns the
            // script's result, or null when there is none.
            return m_browserForm.WebBrowser.Document.InvokeScript("eval", args);
        }

        private void UnhookTimeElapsed()
        {
            // Guards against removing the handler twice, once from PerformTasks and again from
            // Dispose.
            if (!m_timeElapsedHooked)
            {
                return;
            }
            m_timer.Elapsed -= TimeElapsedHandler;
            m_timeElapsedHooked = false;
        }
    }
}
