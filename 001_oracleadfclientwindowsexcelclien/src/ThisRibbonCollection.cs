using System.Windows.Forms;
using System.Diagnostics;
using System.CodeDom.Compiler;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
namespace oracle.adf.client.windows.excel.client
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection :
        Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal AdfdiRibbon AdfdiRibbon
        {
            get
            {
                return this.GetRibbon<AdfdiRibbon>();
            }
        }

        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }
    }
}
