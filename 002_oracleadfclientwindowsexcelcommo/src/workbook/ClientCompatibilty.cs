/*
 * Compares the release recorded in a workbook's startup info with the running client's release,
 * tells the user when the workbook is newer, and raises the recorded release to the client's. Each
 * instance keeps the workbook and its startup info from construction. The checks read the client
 * release at call time, and the only write goes to StartupInfo.ReleaseVersion.
 */
namespace oracle.adf.client.windows.excel.common.workbook
{
    using oracle.adf.client.windows.common;
    using oracle.adf.client.windows.common.logging;
    using oracle.adf.client.windows.common.version;
    using oracle.adf.client.windows.excel.common.res;
    using oracle.adf.client.windows.excel.om.api;
    using System;
    using System.Windows.Forms;
    using oracle.adf.client.windows.common.ui;

    public sealed class ClientCompatibilty
    {
        public ClientCompatibilty( ExcelWorkbook workbook, WorkbookStartupInfo wsi )
        {
            if ( workbook == null )
                throw new ArgumentNullException( "workbook" );

            if ( wsi == null )
                throw new ArgumentNullException( "wsi" );

            // Refuses doc-level startup info, so only workbooks whose info is not doc-level reach
            // these checks.
            if ( wsi.IsDocLevel )
                throw new ArgumentException( "invalid workbook: " + workbook.Name );

            Workbook    = workbook;
            StartupInfo = wsi;
        }

        /// <summary>
        /// examines whether the client's data model release version is compatible with that of the design time data model release version of
        /// the workbook using this instance of <see cref="ClientCompatibilty"/>.
        /// </summary>
        /// <returns>true if the current client release version at the time this method is called is compatible with the design time release version of
        /// the workbook, false otherwise.  Compatibility here means that the data model described in the workbook can be used with the current
        /// version of the client.  If a workbook's release version is null or empty, then it is deemed compatible with the client regardless
        /// of the client's current release version.</returns>
        public bool IsClientReleaseNumberCompatible()
        {
            OracleReleaseNumber currentClientReleaseVersion = AdfdiVersionInfo.ClientReleaseVersion;
            OracleReleaseNumber designTimeWorkbookReleaseVersion = StartupInfo.ReleaseVersion;

            // A workbook with no recorded release is always accepted.
            if ( designTimeWorkbookReleaseVersion == null )
            {
                Logger.CommonLogger.LogVerbose( "Workbook '{0}' has empty release version, deemed compatible with client release version: {1}",
                    Workbook, currentClientReleaseVersion );

                return true;
            }

            // Only the major release counts: a workbook at a higher minor level of the client's
            // major release is still compatible, while one at a higher major release is not.
            bool compatible = currentClientReleaseVersion.MajorRelease >= designTimeWorkbookReleaseVersion.MajorRelease;

            Logger.CommonLogger.LogVerbose( "Workbook '{0}' has release version: {1}, client release version: {2}, is compatible: {3}",
                Workbook, designTimeWorkbookReleaseVersion, currentClientReleaseVersion, compatible );

            return compatible;
        }

        /// <summary>
        /// presents an error message to the user indicating that the data model that the workbook is bound to is incompatible with the
        /// user's current client version.
        /// </summary>
        /// <param name="useWarningMessage">if true, present a warning message which gives the user the choice to continue,
        /// or abort the opening of the workbook.  If false, present a messagebox with an OK button which will
        /// only serve to inform the user, which is not the normal behavior.</param>
        /// <returns>true if the user chooses to continue the open of the workbook, false otherwise.  If <paramref name="useWarningMessage"/> is
        /// false, then this method will always return false.</returns>
        public bool ReportReleaseNumberIncompatibility( bool useWarningMessage )
        {
            string message;

            if ( useWarningMessage )
            {
                string caption = ExcelCommonResources.OpenWorkbookCaption;
                // Both messages carry the workbook name, its recorded release, a fixed product
                // name and the client release.
                message = ExcelCommonErrors.NewWorkbookIsIncompatibleWithOldClientWarning.GetMessage( Workbook.Name,
                    StartupInfo.ReleaseVersion, "Oracle ADF Desktop Integration", AdfdiVersionInfo.ClientReleaseVersion );

                Logger.CommonLogger.LogWarning( message );

                // Button2 makes No the default button, so pressing Enter declines; only an
                // explicit Yes returns true.
                return MsgUtils.Message( message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2 ) == DialogResult.Yes;
            }

            message = ExcelCommonErrors.NewWorkbookIsIncompatibleWithOldClientError.GetMessage( Workbook.Name, StartupInfo.ReleaseVersion,
                "Oracle ADF Desktop Integration", AdfdiVersionInfo.ClientReleaseVersion );

            MsgUtils.ReportError( message );

            return false;
        }

        /// <summary>
        /// ensures that the client release number is set in the current workbook.
        /// </summary>
        public void EnsureClientReleaseNumberIsSet()
        {
            OracleReleaseNumber currentClientReleaseVersion = AdfdiVersionInfo.ClientReleaseVersion;
            OracleReleaseNumber designTimeWorkbookReleaseVersion = StartupInfo.ReleaseVersion;

            // if the workbook's desing time release number is empty or less than the current client's version, then set the
            // design time release version to the client's version.
            if ( designTimeWorkbookReleaseVersion == null || currentClientReleaseVersion.CompareTo( designTimeWorkbookReleaseVersion ) > 0 )
            {
                Logger.CommonLogger.LogVerbose(
                    "setting version release number in workbook '{0}' to '{1}', old version: '{2}'",
                    Workbook, currentClientReleaseVersion, designTimeWorkbookReleaseVersion );

                StartupInfo.ReleaseVersion = currentClientReleaseVersion;
            }
            else
            {
                Logger.CommonLogger.LogVerbose(
                    "skipped: did not set version release number in workbook '{0}' to '{1}', old version: '{2}'",
                    Workbook, currentClientReleaseVersion, designTimeWorkbookReleaseVersion );
            }
        }

        /// <summary>
        /// Set only in the constructor, which rejects null, so the methods use both properties
        /// without null checks.
        /// </summary>
        private ExcelWorkbook Workbook
        {
            get;
            set;
        }

        private WorkbookStartupInfo StartupInfo
        {
            get;
            set;
        }
    }
}
