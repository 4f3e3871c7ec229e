/*
 * Wraps one worksheet-level action (down-sync, up-sync or showing the worksheet's errors) so the
 * runtime action machinery can run it. Invoke hands the object back to its DIWorksheet, which does
 * the actual work. The object itself answers questions about the action: its status text, its
 * display name, and whether error processing and server row positioning apply. An optional
 * status-message expression is built in the constructor and bound through Bind. When there is
 * none, DetailStatusMessage falls back to a built-in message chosen by method type.
 */
using System;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;

using Common = oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// This class represents a worksheet method.
    /// </summary>
    internal sealed class RTWorksheetMethod : RTAction
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// <param name="diSheet">The DIWorksheet.</param>
        /// <param name="wsMethod">The action.</param>
        /// <param name="parent">The RTActionCollection.</param>
        /// </summary>
        public RTWorksheetMethod(DIWorksheet diSheet, WorksheetMethod wsMethod, RTActionCollection parent): 
            base (diSheet, wsMethod, parent)
        {
            // Only a message with a non-empty value gets an expression; a null or empty message
            // leaves the field null, so DetailStatusMessage falls back to the per-type defaults.
            if(wsMethod.DetailStatusMessage != null 
                && false == string.IsNullOrEmpty(wsMethod.DetailStatusMessage.Value))
            {
                m_detailStatusMessageExpression = new RTLabelExpression(diSheet, this, 
                    wsMethod.DetailStatusMessage);
                m_detailStatusMessageExpression.PropertyName = "WorksheetMethod.DetailStatusMessage";
            }
        }
        #endregion

        #region Method overrides
        /// <summary>
        /// Invokes the worksheet method and returns the result.  
        /// </summary>
        /// <returns>The ActionResult of invoking the worksheet method.</returns>
        public override RTAction.ActionResult Invoke() 
        {
            // The worksheet does the work for this definition, so the result is whatever
            // DIWorksheet.Invoke reports for it.
            return m_diSheet.Invoke(this);
        }

        public override void Bind()
        {
            // The status-message expression is bound before the base binding, and only when the
            // constructor built one.
            if (m_detailStatusMessageExpression != null)
            {
                m_detailStatusMessageExpression.Bind();
            }
            base.Bind();
        }
        
        public override string ToString()
        {
            WorksheetMethod worksheetMethod = Action as WorksheetMethod;
            if (worksheetMethod != null)
            {
                // Any method type other than the three listed falls through to the generic name
                // below.
                switch (worksheetMethod.Method)
                {
                    case WorksheetMethodType.DownSync:
                        return "WorksheetMethod.DownSync";
                    case WorksheetMethodType.UpSync:
                        return "WorksheetMethod.UpSync";
                    case WorksheetMethodType.DisplayWorksheetErrors:
                        return "WorksheetMethod.DisplayWorksheetErrors";
               }
            }
            return "WorksheetMethod";
        }

        internal WorksheetMethod WorksheetMethod
        {
            get
            {
                // A direct cast, so an action that is not a WorksheetMethod throws
                // InvalidCastException here instead of yielding null as the as-cast in ToString
                // does.
                return (WorksheetMethod) Action;
            }
        }

        internal override bool IsExemptFromErrorProcessing()
        {
            WorksheetMethodType method = WorksheetMethod.Method;    
            // Only DisplayWorksheetErrors is exempt; DownSync and UpSync always go through error
            // processing.
            return method == WorksheetMethodType.DisplayWorksheetErrors;
        }

        internal override bool NeedsServerRowPositioning
        {
            get
            {
                // Fixed to false for every worksheet method type.
                return false;
            }
        }
        #endregion

        #region Properties

        internal override string DetailStatusMessage 
        {
            get 
            {
                // A null expression means the definition had no non-empty message (see the
                // constructor).
                if(m_detailStatusMessageExpression == null)
                {
                    return GetDefaultDetailStatusMessage();
                }

                return m_detailStatusMessageExpression.Value;
            }
        }
        #endregion

        private string GetDefaultDetailStatusMessage()
        {
            WorksheetMethodType method = WorksheetMethod.Method;
            switch (method)
            {
                case WorksheetMethodType.DownSync:
                    return StatusResources.WorksheetDownSync;
                case WorksheetMethodType.UpSync:
                    return StatusResources.WorksheetUpSync;
                // DisplayWorksheetErrors and any other type get an empty message rather than null.
                default:
                    return string.Empty;
            }
            
        }
        #region Data members
        private RTLabelExpression m_detailStatusMessageExpression = null;
        #endregion
    }
}
