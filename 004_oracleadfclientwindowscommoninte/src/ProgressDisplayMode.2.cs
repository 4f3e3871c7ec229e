namespace oracle.adf.client.windows.common_internal
{
    /// <summary>
    /// Determines which fields are displayed in current dialog.
    /// </summary>
    public enum ProgressDisplayMode
    {
        MessageOnly = 0, // display progress as text
        TwoBars = 1, // display two progress bars
        MainOnly = 2, // display main progress bar only
        DetailOnly = 3, // display detail progress bar only
    }

}
