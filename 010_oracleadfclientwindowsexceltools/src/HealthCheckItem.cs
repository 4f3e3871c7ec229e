/*
 * Holds one check result for the grid and the report: a name and a comment each in English and in
 * display form, a result, help text and an optional version string. The names are fixed when an
 * item is built, while the result, comments and help text can be changed later. The two-argument
 * constructor makes an Info item that has only English text and no display name, comment or help
 * text.
 */
namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// Data unit to be stored in a DataGridView cell.
    /// </summary>
    /// <remarks>
    /// EngComment remembers verification results in English.  Comment
    /// may be localized translation of EngComment.
    /// 
    /// The reason why EngComment is either null or not empty is because when HealthCheckItem
    /// items are added into PrimarySettings, they are required to be non-null and with
    /// comments.  See more discussion in HealthCheckReport.RunHealthCheck().
    /// </remarks>
    internal sealed class HealthCheckItem
    {
        /// <summary>
        /// Constructor, sets all internal properties.
        /// </summary>
        /// <param name="engName">Name in English.</param>
        /// <param name="name">Name to display.</param>
        /// <param name="result">Success/failed value.</param>
        /// <param name="engComment">Comment in English.</param>
        /// <param name="comment">Comment to display.</param>
        /// <param name="helpText">Association help text</param>
        internal HealthCheckItem(
            string engName, 
            string name, 
            HealthCheckResult result,
            string engComment,
            string comment,
            string helpText)
        {
            // The constructor stores all arguments as given, without checks, so any of the strings
            // may be null.
            this.EnglishName = engName;
            this.Name = name;
            this.Result = result;
            this.EnglishComment = engComment;
            this.Comment = comment;
            this.HelpText = helpText;
        }

        /// <summary>
        /// Constructor for non-key fields.
        /// </summary>
        /// <param name="engName">Name in English.</param>
        /// <param name="engComment">Comment in English.</param>
        /// <remarks>
        /// Non-key fields are not checked for verification.
        /// </remarks>
        internal HealthCheckItem(string engName, string engComment)
            : this(engName, null, HealthCheckResult.Info, engComment, null, null)
        {
        }

        /// <summary>
        /// Getter for the name item in English.
        /// </summary>
        internal string EnglishName
        {
            get;
            // Names have private setters, so they are fixed once constructed, while result and
            // comments stay settable for later updates.
            private set;
        }

        /// <summary>
        /// Getter for the name to display.
        /// </summary>
        internal string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Getter and setter of the result of the verification run.
        /// </summary>
        internal HealthCheckResult Result
        {
            // The grid shows Succeeded and Failed with their own icons and any other value, Info
            // included, with the warning icon.
            get;
            set;
        }

        /// <summary>
        /// Getter and setter for the comment text in English.
        /// </summary>
        internal string EnglishComment
        {
            // EnglishComment is the English text, kept apart from the display comment, which may
            // be a translation.
            get;
            set;
        }

        /// <summary>
        /// Getter and setter for the comment to display.
        /// </summary>
        internal string Comment
        {
            // Shown as-is in the grid's comment column; null shows an empty cell.
            get;
            set;
        }

        /// <summary>
        /// Getter and setter for help text
        /// </summary>
        internal string HelpText
        {
            // Shown in the help box when the item's row is selected, through the hidden grid
            // column.
            get;
            set;
        }

        /// <summary>
        /// Version number of development toolset software.
        /// </summary>
        internal string VersionString
        {
            // Neither constructor sets this, so it stays null until assigned.
            get;
            set;
        }
    }
}
