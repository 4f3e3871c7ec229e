/*
 * Runs the health check: with no arguments it shows the interactive form, and with exactly one
 * argument it writes the form's report to that path and closes the form without showing a window.
 * With two or more arguments neither branch runs and Main returns.
 */
using System;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Registered before any form is constructed, so assemblies embedded as resources can
            // be resolved as soon as the form first needs them.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResourceHelper.HandleResolveAssembly);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 0)
            {
                Application.Run(new HealthCheckForm());
            }
            else if (args.Length == 1)
            {
                // print to file
                HealthCheckForm form = new HealthCheckForm();
                // The form is built but never shown, so the report comes from its work alone and
                // no message loop runs.
                form.WriteReportToFile(args[0]);
                form.Close();
            }
        }
    }
}
