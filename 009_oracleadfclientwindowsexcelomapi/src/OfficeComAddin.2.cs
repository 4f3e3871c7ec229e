/*
 * Wraps one Office COMAddIn and exposes its ProgId, description, connection state and automation
 * object. Every property reads the underlying COM object live with nothing cached. Setting Connect
 * logs the add-in and the new state before passing the value on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Microsoft.Office.Core;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class OfficeComAddin
    {
        /// <summary>
        /// Set once by the internal constructor; OfficeComAddinCollection creates instances while
        /// enumerating.
        /// </summary>
        private COMAddIn m_officeAddin;

        internal OfficeComAddin(Microsoft.Office.Core.COMAddIn officeAddin)
        {
            m_officeAddin = officeAddin;
        }
        
        [NotNull]
        public string Id => m_officeAddin.ProgId;

        /// <summary>
        /// !! WARNING !! !! WARNING !! 
        /// Most but not all of the time, Excel/XL2013 will reload the COM plugin.  
        /// We cannot guarantee the DI plugin will not be uninstalled
        /// This means further operations on this instance will fail with acces denied exceptions at the interop level or below.  
        /// </summary>
        public bool Connect
        {
            get => m_officeAddin.Connect;
            set
            {
                Logger.CommonLogger.LogVerbose("Setting Connect state of COM add-in '{0}' to {1}.", Id, value);
                m_officeAddin.Connect = value;
            }
        }
       
        [NotNull]
        public string Description => m_officeAddin.Description;

        /// <summary>
        /// !! WARNING !! !! WARNING !! 
        /// Most but not all of the time, Excel/XL2013 will reload the COM plugin.  
        /// We cannot guarantee the DI plugin will not be uninstalled
        /// This means further operations on this instance will fail with acces denied exceptions at the interop level or below.  
        /// </summary>
        [ExcludeFromCodeCoverage]
        [CanBeNull]
        public object AutomationObject => m_officeAddin.Object;

        public override string ToString()
        {
            // Reads Id, Connect and Description from COM each time, so formatting the string makes
            // three interop calls.
            return $"ProgId={Id} Connect={Connect} Description={Description}";
        }
    }
}
