/*
 * Holds display names for the component types as string constants, in a plain form and in a menu
 * form where an ampersand marks the access-key letter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{ 
    /// <summary>
    /// For use by component hints in order to specify the criteria for the choose-entity dialog.
    /// </summary>
    public static class ComponentNames
    {
      public const string Button = "ADF Button";
      public const string InputText = "ADF Input Text";
      public const string Label = "ADF Label";
      public const string ListOfValues = "ADF List of Values";
      public const string OutputText = "ADF Output Text";
      public const string Table = "ADF Table";
      public const string ReadOnlyTable = "ADF Read-only Table";
      public const string RibbonCommand = "ADF Ribbon Command";
    }

    /// <summary>
    /// Same names with the access-key ampersand placed so that each letter is distinct within the
    /// set; no ribbon command entry appears here.
    /// </summary>
    public static class ComponentNamesForRibbonMenu
    {
      public const string Button = "ADF &Button";
      public const string InputText = "ADF &Input Text";
      public const string Label = "ADF &Label";
      /// <summary>
      /// The access key is V here because L is already taken by Label.
      /// </summary>
      public const string ListOfValues = "ADF List of &Values";
      public const string OutputText = "ADF &Output Text";
      public const string Table = "ADF &Table";
      public const string ReadOnlyTable = "ADF &Read-only Table";
    }
}
