/*
 * The add-in's entry class and its Globals, in the shortest form of what the add-in runtime
 * generates. The runtime creates ThisAddIn with its application factory and the host's
 * application, asks it for its ribbon objects and its automation object, and raises Startup and
 * Shutdown. The constructor sets Globals, so they are in place before WorkbookManager is first
 * touched (its constructor reads them and binds ExcelApplication, which the ribbon's load handler
 * needs).
 */
using System;
using Microsoft.Office.Tools.Ribbon;

namespace oracle.adf.client.windows.excel.client
{
  internal sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
  {
    internal Microsoft.Office.Interop.Excel.Application Application;
    internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

    public ThisAddIn(Microsoft.Office.Tools.Excel.ApplicationFactory factory,
                     Microsoft.Office.Interop.Excel.Application application)
    {
      Globals.Factory = factory;
      this.Application = application;
      this.CustomTaskPanes = factory.CreateCustomTaskPaneCollection();
      Globals.ThisAddIn = this;
      this.Startup += new EventHandler(ThisAddIn_Startup);
      this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
    }

    private void ThisAddIn_Startup(object sender, EventArgs e)
    {
      WorkbookManager.Instance.Startup();
    }

    private void ThisAddIn_Shutdown(object sender, EventArgs e)
    {
      WorkbookManager.Instance.Shutdown();
    }

    protected override IRibbonExtension[] CreateRibbonObjects()
    {
      return new IRibbonExtension[] { new AdfdiRibbon() };
    }

    protected override object RequestComAddInAutomationService()
    {
      return WorkbookManager.Instance.AutomationProxy;
    }
  }

  internal sealed partial class Globals
  {
    private static ThisRibbonCollection _ThisRibbonCollection;

    private Globals()
    {
    }

    internal static ThisAddIn ThisAddIn { get; set; }

    internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; set; }

    internal static ThisRibbonCollection Ribbons
    {
      get
      {
        if (_ThisRibbonCollection == null)
        {
          _ThisRibbonCollection = new ThisRibbonCollection(Factory.GetRibbonFactory());
        }
        return _ThisRibbonCollection;
      }
    }
  }
}
