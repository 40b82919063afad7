/*
 * Chooses a mode by the process's role. An administrator process runs GdalConfigurator directly
 * with no window and exits with 0 on success or -1 on failure. Any other process shows MainView
 * and exits with 0.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace GDAL_Driver_Configuration_Utility
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Under UAC a non-elevated administrator's token reads false here, so such a process
            // gets the window.
            bool runningAsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (runningAsAdmin)
            {
                GdalConfigurator configurator = new GdalConfigurator();
                bool success = configurator.ConfigureGdal();
                if (!success)
                {
                    return -1;
                }
                return 0;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainView());
            return 0;    
        }
    }
}
