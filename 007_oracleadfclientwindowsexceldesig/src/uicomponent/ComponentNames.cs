namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// The ADFDI component names.These should correspond to the names found
    /// in Components.xml in the Importer. Basically they are the property
    /// "DefBase" in the definition file.
    /// </summary>
    public static class ComponentNames
    {
        public const string InputText = "ADF Input Text";
        public const string InputDate = "ADF Input Date";
        public const string Label = "ADF Label";
        public const string ListOfValues = "ADF List of Values";
        public const string OutputText = "ADF Output Text";
        public const string Image = "ADF Image";
        public const string Table = "ADF Table";
        public const string ReadOnlyTable = "ADF Read-only Table";
        public const string RibbonCommand = "ADF Ribbon Command";
    }

    /// <summary>
    /// The ADFDI component names with &(ampersand) accelerator as required in
    /// the relavent places like context menu/ribbon View tool but NOT in ADFDI dialogs.
    /// These should correspond to the names found
    /// in Components.xml in the Importer. Basically they are the property
    /// "DefBase" in the definition file.
    /// </summary>
    public static class ComponentNamesForRibbonMenu
    {
        public const string InputText = "ADF &Input Text";
        public const string InputDate = "ADF Input &Date";
        public const string Label = "ADF &Label";
        public const string ListOfValues = "ADF List of &Values";
        public const string OutputText = "ADF &Output Text";
        public const string Image = "ADF I&mage";
        public const string Table = "ADF &Table";
        public const string ReadOnlyTable = "ADF &Read-only Table";
    }
}
