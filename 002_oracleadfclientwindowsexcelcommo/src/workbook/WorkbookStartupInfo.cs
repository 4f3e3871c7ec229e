/*
 * Reads and writes a workbook's startup settings through a ParameterSheet wrapper and classifies
 * the workbook from them. WorkbookStartupInfo translates the stored mode string to StartupMode and
 * back. It passes the application root and parameters straight through. It caches the release,
 * enabled and published versions after their first read or write, so later reads skip the sheet.
 * Static helpers look only at the solution version: a whole number of at least one marks an
 * enabled workbook, and an empty one marks a document-level workbook. WorkbookType finds the
 * parameter worksheet once and reports NonIntegrated, Dls or Alai from it.
 */
#region Imports

using System;
using System.Collections.Generic;

using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.version;

#endregion

namespace oracle.adf.client.windows.excel.common.workbook
{
	/// <summary>
	/// Provides access to information stored as initial workbook configuration.  This information is used to identify the 
	/// workbook as an ADF spreadsheet, to indicate whether it is a runtime workbook, designer workbook, or other type,
	/// and to pass configuration information for the user's current session. 
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class supports the reading of the startup information from an ADF parameter sheet.
	/// </para>
	/// <para>
	/// Instances of this class are created with a workbook, then inspection methods are used to determine the
	/// properties of the sheet.  The release, enabled and published versions are cached after they are first read.
	/// </para>
	/// </remarks>
	/// <seealso cref="ParameterSheet"/>
	public class WorkbookStartupInfo
	{
		#region Internal Constants

		/// <summary>
		/// Smallest solution version that IsAdfdiEnabledWorkbook accepts; a parsed value of 0 or
		/// any negative number is rejected.
		/// </summary>
		private const int AdfdiSolutionVersionMinimum = 1;
		/// <summary>
		/// Mode strings as stored in the parameter sheet; MapMode compares them ordinally and
		/// case-sensitively, so "rt" maps to StartupMode.None.
		/// </summary>
		private const String AdfdiModeRuntime = "RT";
		private const String AdfdiModeDesigntime = "DT";
		private const String AdfdiModeTest = "TST";

		#endregion

		/// <summary>
		/// Every property and method of an instance reads and writes the sheet through this
		/// wrapper, which a constructor assigns once.
		/// </summary>
		private ParameterSheet m_parameterSheet;
		
		//*************************************Release*Version*********************************************//
		private OracleReleaseNumber m_cachedReleaseVersion;
		/// <summary>
		/// Indicates whether we have already loaded the release version from the parameter sheet.
		/// </summary>
		private bool m_haveLoadedReleaseVersion;
		//*************************************Enabled*Version*********************************************//
		// Enabled maybe different from Release version.
		private OracleReleaseNumber m_cachedEnabledVersion;
		/// <summary>
		/// Indicates whether we have already loaded the Enabled version from the parameter sheet.
		/// </summary>
		private bool m_haveLoadedEnabledVersion;
		
		//****************************************Publish Version*******************************************//
		/// <summary>
		/// The cached published version.
		/// </summary>
		private String m_cachedPublishedVersion;
		/// <summary>
		/// Indicates whether the publish version was loaded or not
		/// </summary>
		private bool m_haveLoadedPublishedVersion;

		#region Constructor

		/// <summary>
		/// Create a representation of a workbook as an ADF spreadsheet.
		/// </summary>
		/// <param name="workbook">The workbook against which the operations are to be performed.</param>
		public WorkbookStartupInfo( ExcelWorkbook workbook )
		{
			m_parameterSheet = new ParameterSheet(workbook);
		}

		/// <summary>
		/// Create a representation of a workbook as an ADF spreadsheet.
		/// </summary>
		/// <param name="workbook">The workbook against which the operations are to be performed.</param>
		/// <param name="parameterSheet">The sheet within the workbook containing startup information.</param>
		internal WorkbookStartupInfo( ExcelWorkbook workbook,
					   ExcelWorksheet parameterSheet )
		{
			// Used when the caller has already found the parameter worksheet, as WorkbookType
			// does, so the wrapper is handed that sheet directly.
			m_parameterSheet = new ParameterSheet(workbook,parameterSheet);
		}

		#endregion
		
		#region Properties

		/// <summary>
		/// The mode for the ADF binding model.  Valid values are constants in
		/// <see cref="StartupMode"/>; see also <see cref="SetMode"/>.  The mode is stored
		/// in the parameter sheet as a string.
		/// </summary>
		/// <seealso cref="SetMode"/>
		/// <seealso cref="StartupMode"/>
		public StartupMode Mode
		{
			// Mode is not cached: each get re-reads the stored string, and an unknown or empty
			// string yields StartupMode.None. Setting None stores an empty string, which reads
			// back as None.
			get { return MapMode(m_parameterSheet.Mode); }
			set { m_parameterSheet.Mode = MapMode(value); }
		}
		
		/// <summary>
		/// The application root for the ADF application.
		/// </summary>
		/// <example>ADFDI_ExercisePerformance_Proj_WebApp-context-root</example>
		public String AppRoot
		{
			get { return m_parameterSheet.AppRoot; }
			set { m_parameterSheet.AppRoot = value; }
		}

		/// <summary>
		/// The parameters for the workbook's ADF DataControl.
		/// </summary>
		public Dictionary<String,String> Parameters
		{
			get { return m_parameterSheet.Parameters; }
			set { m_parameterSheet.Parameters = value; }
		}
		
		/// <summary>
		/// If this is a valid ADFdi workbook, determines whether this is document-level
		/// support.
		/// </summary>
		internal bool IsDocLevel
		{
			// Reads the solution version on every access; true only when the stored value is an
			// empty string, false when it is null or has any characters.
			get { return IsDocLevelVer(m_parameterSheet.SolutionVersion); }
		}
		
		/// <summary>
		/// Returns the Oracle release that the sheet was originally generated with
		/// </summary>
		internal OracleReleaseNumber ReleaseVersion{
			get{
				// The flag, not a null cache, marks a finished load. When the stored string is
				// empty the cache stays null, and later gets return null without re-reading the
				// sheet. Once loaded, changes that another instance writes to the sheet are not
				// seen.
				if (!m_haveLoadedReleaseVersion)
				{
					String relVerString = m_parameterSheet.ReleaseVersion;
					if (!String.IsNullOrEmpty(relVerString))
					{
						m_cachedReleaseVersion = new OracleReleaseNumber(relVerString);
					}
					m_haveLoadedReleaseVersion = true;
				}
				return m_cachedReleaseVersion;
			}
			set{
				// Null is refused, so this setter never writes a missing release version. The
				// value is written with ToString and cached as given, so the next get returns this
				// same object.
				if(value == null )
					throw new ArgumentNullException("value");
				m_parameterSheet.ReleaseVersion = value.ToString();
				m_cachedReleaseVersion = value;
				m_haveLoadedReleaseVersion = true;
			}
		}
		
		/// <summary>
		/// Get/Set enabled release version number.
		/// </summary>
		public OracleReleaseNumber EnabledVersion{
			get{
				// Same lazy load as ReleaseVersion, kept separately because the enabled version is
				// stored in its own entry and may differ from the release version.
				if (!m_haveLoadedEnabledVersion)
				{
					String enabledVersionString = m_parameterSheet.EnabledVersion;
					if (!String.IsNullOrEmpty(enabledVersionString))
					{
						m_cachedEnabledVersion = new OracleReleaseNumber(enabledVersionString);
					}
					m_haveLoadedEnabledVersion = true;
				}
				return m_cachedEnabledVersion;
			}
			set{
				if(value == null )
					throw new ArgumentNullException("value");
				m_parameterSheet.EnabledVersion = value.ToString();
				m_cachedEnabledVersion = value;
				m_haveLoadedEnabledVersion = true;
			}
		}
		
		//********************************Publish version Apis****************************//
		/// <summary>
		/// Get/Set the published version; an empty string if none is stored.
		/// </summary>
		public String PublishedVersion{
			get{
				if (!m_haveLoadedPublishedVersion)
				{
					String publishedVer = m_parameterSheet.PublishedVersion;

					// Null and empty are both normalized to String.Empty, so callers never see
					// null; the log below records the raw stored value.
					m_cachedPublishedVersion = String.IsNullOrEmpty(publishedVer) ? String.Empty : publishedVer;
					m_haveLoadedPublishedVersion = true;
					Logger.CommonLogger.LogVerbose("found Published Version: {0}", publishedVer);
				}
				return m_cachedPublishedVersion;
			}
			set{
				// Null is stored and cached as an empty string, which matches what the getter
				// returns for a missing value.
				String version = (value == null) ? String.Empty : value;
				Logger.CommonLogger.LogVerbose("setting Published Version to: {0}", version);
				m_parameterSheet.PublishedVersion = version;
				m_cachedPublishedVersion = version;
				m_haveLoadedPublishedVersion = true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Set up a workbook to serve as an ADFdi workbook.  A Parameter Sheet is created and 
		/// populated with minimum startup parameters.
		/// </summary>
		public static void EnableWorkbookForAdfdi( ExcelWorkbook workbook )
		{
			ParameterSheet.InitializeNewWorkbook(workbook);
		}

		/// <summary>
		/// Check whether the specified workbook is an ADFdi workbook.  This is done by reading the
		/// solution version from the ADF Parameter Sheet and checking that it is a number not
		/// below the minimum solution version.
		/// </summary>
		public static bool IsAdfdiEnabledWorkbook( ExcelWorkbook workbook )
		{
			// Traces: null or "" returns false at the first test, "abc" fails TryParse, "0" parses
			// but is below the minimum, and "3" returns true. TryParse uses the default integer
			// rules, so surrounding whitespace and a leading sign are accepted.
			String solutionVer = ParameterSheet.GetSolutionVersion(workbook);
			if (solutionVer == null || solutionVer.Length == 0)
			{
				Logger.CommonLogger.LogVerbose("Workbook {0} - no solution version, not ADFdi-enabled", workbook.Name);
				return false;
			}

			int solutionVerNum;
			bool parsed = Int32.TryParse(solutionVer, out solutionVerNum);
			if (!parsed)
			{
				Logger.CommonLogger.LogVerbose("Workbook {0} - bad version number, not ADFdi-enabled", workbook.Name);
				return false;
			}
			if (solutionVerNum < AdfdiSolutionVersionMinimum)
			{
				Logger.CommonLogger.LogVerbose("Workbook {0} - version number {1} < minimum version {2}, not ADFdi-enabled", 
				                               workbook.Name, solutionVerNum, AdfdiSolutionVersionMinimum);
				return false;
			}
			
			Logger.CommonLogger.LogVerbose("Workbook {0} - ADFdi-enabled", workbook.Name);
			return true;
		}

		/// <summary>
		/// Check whether the specified workbook is an ADF doc-level workbook, based on
		/// the solution version stored in its parameter sheet.
		/// </summary>
		public static bool IsDocLevelWorkbook( ExcelWorkbook workbook )
		{
			// The same solution version is tested differently here: an empty string means
			// doc-level. A workbook can therefore be doc-level while IsAdfdiEnabledWorkbook
			// returns false for it.
			String solutionVer = ParameterSheet.GetSolutionVersion(workbook);

			// return whether it's a doc-level workbook
			return IsDocLevelVer(solutionVer);
		}

		/// <summary>
		/// Set the mode for the ADF binding model from its stored string form.
		/// Unknown strings map to <see cref="StartupMode.None"/>.
		/// </summary>
		/// <remarks>
		/// This method internally sets the <code>Mode</code> property.
		/// Instead of using this method, call the corresponding property.
		/// </remarks>
		public void SetMode( String mode )
		{
			// The string is mapped to an enum, and the Mode setter maps it back. An unrecognized
			// value such as "XX" is therefore stored as an empty string.
			Mode = MapMode(mode);
		}
		
		/// <summary>
		/// Check whether an incoming mode value, read from a workbook, is valid.
		/// </summary>
		/// <param name="mode">the mode value to check for validity</param>
		public static bool IsValidMode( String mode )
		{
			// True only for the three mode strings, matched exactly.
			return !(MapMode(mode) == StartupMode.None);
		}

		#endregion

		#region Private Methods

		//*************************Mode******************************//

		private static StartupMode MapMode( String mode )
		{
			// Calling Equals on the constant makes a null mode fall through to None instead of
			// throwing.
			if (AdfdiModeDesigntime.Equals(mode))
				return StartupMode.Designtime;
			if (AdfdiModeRuntime.Equals(mode))
				return StartupMode.Runtime;
			if (AdfdiModeTest.Equals(mode))
				return StartupMode.Test;
			return StartupMode.None;
		}

		private static String MapMode( StartupMode mode )
		{
			switch (mode)
			{
				case StartupMode.Designtime:
					return AdfdiModeDesigntime;
				case StartupMode.Runtime:
					return AdfdiModeRuntime;
				case StartupMode.Test:
					return AdfdiModeTest;
				// None and any value outside the enum both map to an empty string.
				case StartupMode.None:
				default:
					return String.Empty;
			}
		}

		//***********************DocLevel*********************************//
		
		/// <summary>
		/// Static method to determine whether a solution version is a valid doc-level
		/// solution version: no value present.
		/// </summary>
		/// <param name="solutionVer">the string solution version</param>
		/// <returns>true if the specified (string) solution version is for a 
		/// doc-level workbook</returns>
		private static bool IsDocLevelVer( String solutionVer )
		{
			// Null counts as not doc-level; an empty string is the only doc-level value.
			if (solutionVer == null)
				return false;
			// for doc-level, solution version must be empty
			return solutionVer.Length == 0;
		}

		#endregion

	}

	/// <summary>
	/// Provide a generic determination of the type of a workbook.
	/// </summary>
	/// <remarks>
	/// The parameter sheet of the workbook is looked up on construction.
	/// </remarks>
	public sealed class WorkbookType
	{
		#region Private Data
		
		private WorkbookStartupInfo m_startupInfo;
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// Determine the type of the specified workbook.
		/// </summary>
		/// <param name="workbook">the workbook to inspect</param>
		public WorkbookType( ExcelWorkbook workbook )
		{
			// The sheet is looked up only once. If it is absent, no startup info is created, and
			// every later read of Value and StartupInfo reflects that.
			ExcelWorksheet parameterSheet = ParameterSheet.FindParameterWorksheet(workbook);
			if ( parameterSheet != null )
			{
				m_startupInfo = new WorkbookStartupInfo(workbook,parameterSheet);
			}
		}
		
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets the type of workbook.
		/// </summary>
		public WorkbookTypeValue Value
		{
			get
			{
				if ( m_startupInfo == null )
				{
					return WorkbookTypeValue.NonIntegrated;
				}
				// Any workbook with a parameter sheet whose solution version is not empty is
				// reported as Alai, even when that version is unparsable or below the minimum.
				// IsAdfdiEnabledWorkbook is not consulted here.
				return (m_startupInfo.IsDocLevel ? WorkbookTypeValue.Dls : WorkbookTypeValue.Alai);
			}
		}
		
		/// <summary>
		/// Gets the startup info.
		/// </summary>
		public WorkbookStartupInfo StartupInfo
		{
			// Null when the workbook had no parameter worksheet at construction.
			get { return m_startupInfo; }
		}
		#endregion
	}
}
