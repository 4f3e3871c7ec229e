using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.res
{
  /// <summary>
  /// Keys of the operation (override) strings
  /// </summary>
  internal static class OverrideResourceKeys
  {
    internal const string UPLOAD_OPTIONS_TITLE = "UPLOAD_OPTIONS_TITLE";
    internal const string UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL = "UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL";
    internal const string UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL = "UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL";
    internal const string DOWNLOAD_OVERWRITE_TITLE = "DOWNLOAD_OVERWRITE_TITLE";
    internal const string DOWNLOAD_OVERWRITE_PROMPT = "DOWNLOAD_OVERWRITE_PROMPT";
    internal const string INITIALIZE_OVERWRITE_TITLE = "INITIALIZE_OVERWRITE_TITLE";
    internal const string INITIALIZE_OVERWRITE_PROMPT = "INITIALIZE_OVERWRITE_PROMPT";
    internal const string CLEARDATA_CONFIRM_TITLE = "CLEARDATA_CONFIRM_TITLE";
    internal const string CLEARDATA_CONFIRM_PROMPT = "CLEARDATA_CONFIRM_PROMPT";
    internal const string LOGOUT_STATUS_TITLE = "LOGOUT_STATUS_TITLE";
    internal const string LOGOUT_STATUS_PROMPT = "LOGOUT_STATUS_PROMPT";
    internal const string COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE = "COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE";
    internal const string COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT = "COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT";
    // Upload status message returned when the state of the data was unmodified on the client.
    internal const string UPLOAD_STATUS_NO_UPDATES = "UPLOAD_STATUS_NO_UPDATES";
    // Upload status message returned when a specified row to update/remove from the server could not be found.
    internal const string TABLE_UPLOAD_RECORD_NOT_FOUND = "TABLE_UPLOAD_RECORD_NOT_FOUND";
    // Upload status message returned when an attempt is made (by the client) to insert the same record a second time.
    internal const string TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE = "TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE";
    // Upload status messages prepending the commit failures occurring on the server for a module
    internal const string TABLE_COMMIT_FAILED_1 = "TABLE_COMMIT_FAILED_1";
    // Upload status messages appending the commit failures occurring on the server for a module
    internal const string TABLE_COMMIT_FAILURE_DETAILS_2 = "TABLE_COMMIT_FAILURE_DETAILS_2";
    // Upload status message returned when a modified row is successfully updated on the server
    internal const string TABLE_UPLOAD_ROW_UPDATE_SUCCESS = "TABLE_UPLOAD_ROW_UPDATE_SUCCESS";
    // Upload status message returned when a new row is successfully inserted on the server
    internal const string TABLE_UPLOAD_ROW_INSERT_SUCCESS = "TABLE_UPLOAD_ROW_INSERT_SUCCESS";
    // Upload status message returned when the commit for an attempt to update a row fails on the server
    internal const string TABLE_UPLOAD_ROW_UPDATE_FAILURE = "TABLE_UPLOAD_ROW_UPDATE_FAILURE";
    // Upload status message returned when the commit for an attempt to insert a row fails on the server
    internal const string TABLE_UPLOAD_ROW_INSERT_FAILURE = "TABLE_UPLOAD_ROW_INSERT_FAILURE";
    // Upload status message returned when the commit on the server for a deletion failed.
    internal const string TABLE_DELETE_ROW_FAILURE = "TABLE_DELETE_ROW_FAILURE";
    // Upload status message returned when the client provides an invalid key value for a row during upload.
    internal const string TABLE_ROW_KEY_VALUE_INVALID = "TABLE_ROW_KEY_VALUE_INVALID";
    // Download status message returned when an unknown server-side error occurred.
    internal const string TABLE_DOWNLOAD_FAILURE = "TABLE_DOWNLOAD_FAILURE";
    // Download status message returned when an unknown server-side error occurred during a flagged download.
    internal const string TABLE_DOWNLOAD_FLAGGED_FAILURE = "TABLE_DOWNLOAD_FLAGGED_FAILURE";
    // Download status message returned when an unknown server-side error occurred during a download for insert.
    internal const string TABLE_DOWNLOAD_FOR_INSERT_FAILURE = "TABLE_DOWNLOAD_FOR_INSERT_FAILURE";
    // Download status message returned when a requested row could not be found on the server during a flagged download.
    internal const string TABLE_DOWNLOAD_ROW_FAILURE = "TABLE_DOWNLOAD_ROW_FAILURE";
    //
    // The following 7 keys are used to define what is shown in the message details dialog when the 'Details' button
    // in an error message is pressed.
    //
    // Use indentifying text instead of label to allow display of the details with rows local to worksheet, worksheet
    // split over table, or partially downloaded table.
    internal const string MESSAGE_DETAILS_NONE = "MESSAGE_DETAILS_NONE";
    internal const string MESSAGE_DETAILS_ROW_TITLE = "MESSAGE_DETAILS_ROW_TITLE";
    internal const string MESSAGE_DETAILS_ROW_PROMPT = "MESSAGE_DETAILS_ROW_PROMPT";
    internal const string MESSAGE_DETAILS_TABLE_TITLE = "MESSAGE_DETAILS_TABLE_TITLE";
    internal const string MESSAGE_DETAILS_TABLE_PROMPT = "MESSAGE_DETAILS_TABLE_PROMPT";
    internal const string MESSAGE_DETAILS_WORKSHEET_TITLE = "MESSAGE_DETAILS_WORKSHEET_TITLE";
    internal const string MESSAGE_DETAILS_WORKSHEET_PROMPT = "MESSAGE_DETAILS_WORKSHEET_PROMPT";
    //The following two strings are used to indicate if the row number value could not be parsed
    internal const string MESSAGE_DETAILS_PARSE_FAILURE = "MESSAGE_DETAILS_PARSE_FAILURE";
    internal const string MESSAGE_DETAILS_HELP_LABEL = "MESSAGE_DETAILS_HELP_LABEL";

    // The following is the message prompt displayed in an upload status message when an operation failed for a table
    internal const string MESSAGE_LABEL_FAILED_1 = "MESSAGE_LABEL_FAILED_1";
    // It is also used for display of problems found in the worksheet which don't indicate a specific row number
    internal const string MESSAGE_LABEL_DEFAULT_CONTEXT = "MESSAGE_LABEL_DEFAULT_CONTEXT";
    // This is the title of the prompt that is displayed in webADI 2 when more than 25K but less than or equal 50K rows were uploaded.
    internal const string ROWLIMIT_WARNINGS_TITLE = "ROWLIMIT_WARNINGS_TITLE";
    // These are the messages displayed when settings are to be changed
    internal const string SETTINGS_CONFIRM_TITLE = "SETTINGS_CONFIRM_TITLE";
    internal const string SETTINGS_CONFIRM_PROMPT = "SETTINGS_CONFIRM_PROMPT";
    internal const string SETTINGS_EDIT_TITLE = "SETTINGS_EDIT_TITLE";
    internal const string SETTINGS_EDIT_PROMPT = "SETTINGS_EDIT_PROMPT";

    private static IEnumerable<string> s_AllOverrideKeys;
    internal static IEnumerable<string> AllOverrideKeys
    {
      get
      {
        if (s_AllOverrideKeys == null)
          s_AllOverrideKeys = new List<string>
          {
            UPLOAD_OPTIONS_TITLE,
            UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL,
            UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL,
            DOWNLOAD_OVERWRITE_TITLE,
            DOWNLOAD_OVERWRITE_PROMPT,
            INITIALIZE_OVERWRITE_TITLE,
            INITIALIZE_OVERWRITE_PROMPT,
            CLEARDATA_CONFIRM_TITLE,
            CLEARDATA_CONFIRM_PROMPT,
            LOGOUT_STATUS_TITLE,
            LOGOUT_STATUS_PROMPT,
            COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE,
            COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT,
            UPLOAD_STATUS_NO_UPDATES,
            TABLE_UPLOAD_RECORD_NOT_FOUND,
            TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE,
            TABLE_COMMIT_FAILED_1,
            TABLE_COMMIT_FAILURE_DETAILS_2,
            TABLE_UPLOAD_ROW_UPDATE_SUCCESS,
            TABLE_UPLOAD_ROW_INSERT_SUCCESS,
            TABLE_UPLOAD_ROW_UPDATE_FAILURE,
            TABLE_UPLOAD_ROW_INSERT_FAILURE,
            TABLE_DELETE_ROW_FAILURE,
            TABLE_ROW_KEY_VALUE_INVALID,
            TABLE_DOWNLOAD_FAILURE,
            TABLE_DOWNLOAD_FLAGGED_FAILURE,
            TABLE_DOWNLOAD_FOR_INSERT_FAILURE,
            TABLE_DOWNLOAD_ROW_FAILURE,
            MESSAGE_DETAILS_NONE,
            MESSAGE_DETAILS_ROW_TITLE,
            MESSAGE_DETAILS_ROW_PROMPT,
            MESSAGE_DETAILS_TABLE_TITLE,
            MESSAGE_DETAILS_TABLE_PROMPT,
            MESSAGE_DETAILS_WORKSHEET_TITLE,
            MESSAGE_DETAILS_WORKSHEET_PROMPT,
            MESSAGE_DETAILS_PARSE_FAILURE,
            MESSAGE_DETAILS_HELP_LABEL,
            MESSAGE_LABEL_FAILED_1,
            MESSAGE_LABEL_DEFAULT_CONTEXT,
            ROWLIMIT_WARNINGS_TITLE,
            SETTINGS_CONFIRM_TITLE,
            SETTINGS_CONFIRM_PROMPT,
            SETTINGS_EDIT_TITLE,
            SETTINGS_EDIT_PROMPT
          };
        return s_AllOverrideKeys;
      }
    }    
  }
}
