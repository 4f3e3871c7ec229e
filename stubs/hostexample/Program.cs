// Host example (not the real host): a short Windows Forms program that does Excel's part for the add-in.
// It creates the stand-in application, loads the add-in as the add-in runtime does (ThisAddIn, its
// ribbons, its automation object in COMAddIns, start-up, ribbon load), and shows the ribbon, the active
// sheet's cells, the sheet tabs and the custom task panes.
//   HostExample.exe [workbook] [--script FILE]
// With --script it performs the file's host actions, one a line, as a macro would, and prints what
// they give on standard output (see ScriptRunner).
using System;
using System.Windows.Forms;

namespace HostExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string workbook = null;
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--script" && i + 1 < args.Length)
                {
                    script = args[++i];
                }
                else
                {
                    workbook = args[i];
                }
            }
            Application.EnableVisualStyles();
            var form = new HostForm(workbook, script);
            Application.Run(form);
            return form.ExitCode;
        }
    }
}
