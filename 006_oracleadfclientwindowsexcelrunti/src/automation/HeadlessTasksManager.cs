/*
 * Keeps one ordered queue of browser actions per dialog identifier and runs that queue inside the
 * dialog's WebView2 page in headless mode. Callers register clicks, text entries and table-row
 * picks through the singleton; GetTaskSequence creates each queue on first use and returns null
 * when headless mode is off, so registration then does nothing. When a dialog opens, PerformTasks
 * hands its queue to HeadlessHtmlTaskSequence. That class turns every task into one script line,
 * wraps the lines in a script that waits until the page is ready, and injects it.
 * ClearPageHeadlessTasks removes a dialog's queue, and the next registration for that identifier
 * starts a new, empty one.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using oracle.adf.client.windows.common.browser;

namespace oracle.adf.client.windows.excel.runtime.automation
{
   /// <summary>
   /// Singleton instance that takes care of registering tasks for headless
   /// execution by various parts of ADFdi
   /// </summary>
   [ExcludeFromCodeCoverage]
   public sealed class HeadlessTasksManager
   {
      /// <summary>
      /// Private Constructor - this class is a singleton
      /// </summary>
      private HeadlessTasksManager()
      {
      }
      
      /// <summary>
       /// The static instance of headless manager
       /// </summary>
      public static HeadlessTasksManager Instance { get { return s_headlessManagerInstance; } }
      
      /// <summary>
      /// Adds an arbitrary task to the main headless sequence
      /// </summary>
      /// <param name="dialogId">(Identifier of browser websheet name)</param>
      /// <param name="task">(the HTML task to add)</param>
      private void RegisterTask(string dialogId, HeadlessMdlpRowClick task)
      {
         // A null result means headless mode is off or the identifier is null, so the task is
         // dropped without an error.
         HeadlessHtmlTaskSequence taskSequence = GetTaskSequence(dialogId);
         if (taskSequence != null)
         {
            taskSequence.AddTask(task);
            Logger.CommonLogger.LogVerbose("Registered headless task for web dialog {0}: {1}.", dialogId, task);
         }
      }
      
      /// <summary>
      /// Adds a click to the main headless sequence
      /// </summary>
      public void RegisterWebDialogClick(string dialogId, string elementId)
      {
         HeadlessHtmlTaskSequence taskSequence = GetTaskSequence(dialogId);
         if (taskSequence != null)
         {
            taskSequence.AddClick(elementId);
            Logger.CommonLogger.LogVerbose("Registered headless click for web dialog {0}, Element {1}.", dialogId, elementId);
         }
      }
      
      /// <summary>
      /// Adds a set of text to the main headless sequence
      /// </summary>
      public void RegisterWebDialogTextEntry(string dialogId, string elementId, string value)
      {
         HeadlessHtmlTaskSequence taskSequence = GetTaskSequence(dialogId);
         if (taskSequence != null)
         {
            taskSequence.AddTextEntry(elementId, value);
         }
      }

      /// <summary>
      /// Queues the row pick and then the OK or Cancel click on one fixed identifier, so the row is
      /// selected before the dialog is closed; for example, row 2 with accept true runs the row
      /// click and then the click on ADFdi_OK.
      /// </summary>
      public void RegisterMdlpDialogChoice(int row, bool accept)
      {
         RegisterTask("_adfdi_mdlp_dialog_automation_id", new HeadlessMdlpRowClick(row));
         RegisterWebDialogClick("_adfdi_mdlp_dialog_automation_id", accept ? "ADFdi_OK" : "ADFdi_Cancel");
      }
     
      /// <summary>
      /// Submits the collected tasks to html dialog
      /// </summary>
      /// <param name="hostForm">the Html Dialog to hold the tasks</param>
      internal void PerformTasks(string dialogId, WebView2Form hostForm)
      {
         // Outside headless mode nothing runs, even if queues were filled while the mode was on.
         if (!ClientInfo.Instance.Headless.Enabled)
            return;

         HeadlessHtmlTaskSequence taskSequence = null;
         // The queue stays in the dictionary after it runs, so its tasks run again whenever the
         // same dialog is performed before ClearPageHeadlessTasks is called.
         if (dialogId != null && m_taskSequences != null && m_taskSequences.TryGetValue(dialogId, out taskSequence))
         {
            Logger.CommonLogger.LogInfo("Starting execution of headless tasks for dialog {0}.", dialogId);
            taskSequence.PerformTasks(hostForm);
         }
      }

      internal void ClearPageHeadlessTasks(string dialogId)
      {
         if (!ClientInfo.Instance.Headless.Enabled)
            return;

         // Removing an identifier that is not present leaves the dictionary unchanged, and the
         // message is still logged.
         if (m_taskSequences != null && dialogId != null)
         {
            m_taskSequences.Remove(dialogId);
            Logger.CommonLogger.LogVerbose("Headless tasks cleared for dialog {0}.", dialogId); 
         }
      }
      
      /// <summary>
      /// Gets the html dialog manager's task queue object used to queue browser tasks
      /// </summary>
      /// <returns>(task queue object)</returns>
      private HeadlessHtmlTaskSequence GetTaskSequence(string dialogId)
      {
         if (!ClientInfo.Instance.Headless.Enabled)
         {
            Logger.CommonLogger.LogVerbose("Attempt to register headless task in non-headless mode. Ignoring...");
            return null;
         }

         if (dialogId == null)
            return null;

         // The dictionary is created lazily, so it stays null until the first task is registered
         // in headless mode.
         if (m_taskSequences == null)
            m_taskSequences = new System.Collections.Generic.Dictionary<string, HeadlessHtmlTaskSequence>();

         HeadlessHtmlTaskSequence taskSequence;
         // Repeated calls with the same identifier add to one shared queue, so tasks run in the
         // order they were registered.
         if (!m_taskSequences.TryGetValue(dialogId, out taskSequence))
         { 
            taskSequence = new HeadlessHtmlTaskSequence();
            m_taskSequences.Add(dialogId, taskSequence);
         }

         return taskSequence;
      }

      private static readonly HeadlessTasksManager s_headlessManagerInstance = new HeadlessTasksManager();
      /// <summary>
      /// Maps a dialog identifier to its queue; it is null until the first registration in headless
      /// mode.
      /// </summary>
      private IDictionary<String, HeadlessHtmlTaskSequence> m_taskSequences;
   }

   [ExcludeFromCodeCoverage]
   internal sealed class HeadlessHtmlTaskSequence
   {
       /// <summary>
       /// Tasks are kept in the order they were added, and that order becomes the order of the
       /// lines in the injected script.
       /// </summary>
       readonly IList<HeadlessHtmlTask> m_tasks;


       internal HeadlessHtmlTaskSequence()
       {
           m_tasks = new List<HeadlessHtmlTask>();
       }
       
       /// <summary>
       /// Adds a click to the Html browser task queue
       /// </summary>
       /// <param name="elementId">(html element to be clicked)</param>
       internal void AddClick(string elementId)
       {
           m_tasks.Add(new HeadlessClick(elementId));
       }

       /// <summary>
       /// Adds a set text to the Html browser task queue
       /// </summary>
       internal void AddTextEntry(string elementId, string value)
       {
           m_tasks.Add(new HeadlessTextEntry(elementId, value));
       }

      /// <summary>
      /// Adds an arbitrary task to the Html browser task queue
      /// </summary>
      internal void AddTask(HeadlessHtmlTask task)
      {
         m_tasks.Add(task);
      }

      /// <summary>
      /// Performs the queued browser tasks
      /// </summary>
      internal void PerformTasks(WebView2Form hostForm)
      {
         // An empty queue injects no script and adds no host object.
         if (m_tasks.Count < 1)
            return; //if there are no tasks, then there is nothing to do

         PerformTasksAsync(hostForm);
      }
      
      /// <summary>
      /// Returns to the caller at the first await; the script result is only logged, and nothing
      /// reports it back to PerformTasks.
      /// </summary>
      private async void PerformTasksAsync(WebView2Form browserForm)
      {
         // Exposes the host object under the name adfdi; the script reads it through the
         // synchronous host-object proxy and calls its Log method in debug_adfdi.
         browserForm.WebView2Control.CoreWebView2.AddHostObjectToScript("adfdi", new AdfdiWebView2HostObject());
         // For other approach to syncrony see https://stackoverflow.com/questions/5383933/how-can-i-synchronously-execute-an-ecmascript-function-from-the-web-browser-con
         StringBuilder sb = new StringBuilder().AppendLine();
         // Each task supplies one line, and the lines later become the body of the callback that
         // runs after the page is ready.
         foreach (HeadlessHtmlTask task in m_tasks)
         {
            sb.AppendLine(task.ComputeWebView2Line());
         }
         string tasksLines = sb.ToString();

         // The script's last expression is a string literal, so ExecuteScriptAsync returns that
         // string as JSON without waiting for the promise. Task outcomes reach the log only
         // through debug_adfdi. If any task line throws, the remaining lines are skipped and the
         // error goes to the catch handler.
         string script = @"
const adfdi = chrome.webview.hostObjects.sync.adfdi;

" + scriptHeader + @"

pollForPageReady_adfdi().then(function() {
" + tasksLines + @"
}).catch(function(e){
   debug_adfdi(e);
});
'script promise invoked'
";

         Logger.CommonLogger.LogInfo("Attempting to invoke task sequence: {0}", tasksLines);
         // Returns once the script has started, before the ready-wait and the tasks have finished.
         string result = await browserForm.WebView2Control.ExecuteScriptAsync(script);
         Logger.CommonLogger.LogInfo("ExecuteScriptAsync returned: {0}", result);
      }

      /// <summary>
      /// pollForPageReady_adfdi checks AdfPage.PAGE.isSynchronizedWithServer every 100 ms until
      /// 60000 ms have passed, for at most about 600 checks. A thrown error counts as not ready. At
      /// the time limit it still resolves, so the tasks run on a page that may not be ready.
      /// clickMdlpRow_adfdi finds rows under 'resTbl::db' whose _afrRK attribute equals the index
      /// as text; for example, index 3 matches _afrRK="3". If several rows match, the last one is
      /// clicked. The click and text helpers throw 'element not found' when the id is missing,
      /// which ends the sequence.
      /// </summary>
      private const string scriptHeader = @"

function debug_adfdi(msg) {
   adfdi.Log(msg);
   console.log(msg);
}

function clickElement_adfdi(id) {
   target = document.getElementById(id);
   if (target === null)
      throw 'element not found';
   else {
      debug_adfdi('Clicking ' + target.id + '...');
      target.click();
   }
}

function setText_adfdi(id, value) {
   target = document.getElementById(id);
   if (target === null)
      throw 'element not found';
   else {
      debug_adfdi('Setting value on ' + target.id + '...');
      target.value = value;
   }
}

function clickMdlpRow_adfdi(rowIndex) {
   debug_adfdi('Looking for table row ' + rowIndex + '...');
   tableDiv = document.getElementById('resTbl::db');
   tableRows = tableDiv.getElementsByTagName('tr');
   target = undefined;
   for(let row of tableRows)
      if (row.getAttribute('_afrRK') === rowIndex.toString())
         target = row;

   if (target === undefined)
      throw 'element not found';
   else
   {
      debug_adfdi('Found row. Clicking...');
      target.click();
   }
}

function pollForPageReady_adfdi() {
   debug_adfdi('Waiting for page to load fully...');
   endTime = Number(new Date()) + 60000;
   interval = 100;

   checkCondition = function(resolve, reject) {
      try {
         debug_adfdi('Checking page status...');
         pageReady = AdfPage.PAGE.isSynchronizedWithServer ();
      } catch (err) {
         pageReady = false;
      }
      
      if (pageReady) {
         debug_adfdi('Page is ready!');
         resolve (pageReady);
      } else if (Number (new Date ()) < endTime) {
         // If the condition isn't met but the timeout hasn't elapsed, go again
         debug_adfdi('Sleeping ' + interval + 'ms...');
         setTimeout (checkCondition, interval, resolve, reject);
      } else {
         debug_adfdi('Page still not ready after max time. Proceeding...');
         resolve (pageReady);
      }
   };

   return new Promise(checkCondition);
}
";
   }
}
