using System;
using Microsoft.Office.Tools.Ribbon;
using System.Collections.Generic;
using System.Diagnostics;

namespace oracle.adf.client.windows.excel.client
{
  //===============================================================================================
  // ThisRibbonCollection
  //===============================================================================================

  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
  internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase,
    Microsoft.Office.Tools.Ribbon.RibbonReadOnlyCollection,
    System.Collections.Generic.IList<Microsoft.Office.Tools.Ribbon.IRibbonExtension>,
    System.Collections.Generic.ICollection<Microsoft.Office.Tools.Ribbon.IRibbonExtension>,
    System.Collections.Generic.IEnumerable<Microsoft.Office.Tools.Ribbon.IRibbonExtension>,
    System.Collections.IEnumerable
  {
    #region ThisRibbonCollection : API

    internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
      : base(factory)
    {
    }

    internal AdfdiRibbon AdfdiRibbon
    {
      get  { return this.GetRibbon<AdfdiRibbon>(); }
    }

    #endregion // ThisRibbonCollection : API
    //==============================================================================================
    #region ThisRibbonCollection : interface implementation

    Microsoft.Office.Tools.Ribbon.IRibbonExtension Microsoft.Office.Tools.Ribbon.RibbonReadOnlyCollection.GetRibbon(Type t)
    {
      return base.GetRibbon(t);
    }

    System.Collections.Generic.IList<Microsoft.Office.Tools.Ribbon.IRibbonExtension> Microsoft.Office.Tools.Ribbon.RibbonReadOnlyCollection.GetRibbonContextCollection(object context, Type ribbonType)
    {
      return base.GetRibbonContextCollection(context, ribbonType);
    }

    #endregion // ThisRibbonCollection : interface implementation
    //==============================================================================================

  } // EO class ThisRibbonCollection


  //===============================================================================================
  // END ThisRibbonCollection
  //===============================================================================================
  
}
