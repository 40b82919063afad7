/*
 * Relaunches this same executable with the runas verb to ask for elevation, waits for it to exit,
 * and reports success when the exit code is 0. The elevated instance takes the administrator path
 * in Program.Main, which returns 0 or -1.
 */
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

namespace GDAL_Driver_Configuration_Utility
{
    public class MainController
    {
        public bool HandleOkButton()
        {
            return ConfigureGdal();
        }

        private bool ConfigureGdal()
        {
            return RunElevated(Application.ExecutablePath);
        }

        private bool RunElevated(string fileName)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            try
            {
                // Blocks the caller until the elevated copy has finished its work and exited.
                Process p = Process.Start(processInfo);
                p.WaitForExit();
                return (p.ExitCode == 0);
            }
            catch (Win32Exception)
            {
                //Do nothing. Probably the user canceled the UAC window
            }
            return false;
        }
    }
}
