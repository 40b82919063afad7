/*
 * Finds a desktop install through the local-machine registry, copies a version-matched driver DLL
 * from this executable's folder into a plug-in folder under that install's bin directory, and then
 * appends any missing raster format entries to RasterFormats.dat there. ConfigureGdal is the only
 * public entry point and runs the steps in order: bin directory, version, copy, register. The
 * first step that fails makes it return false, and no later step runs. The two registry lookups
 * scan the subkeys separately, so with several matching subkeys the directory and the version can
 * come from different ones.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace GDAL_Driver_Configuration_Utility
{
    public class GdalConfigurator
    {
        /// <summary>
        /// Every source DLL is copied under this single name, so the plug-in folder holds one
        /// driver whatever the version.
        /// </summary>
        private const string GdalDriverName = "gdal_PICT.dll";

        /// <summary>
        /// Minor version 0 uses the first prefix alone; other minors use the second prefix plus
        /// "_major_minor", e.g. 10.2 selects gdal_PICT18_10_2.dll.
        /// </summary>
        private const string Gdal16DriverNamePrefix = "gdal_PICT16";
        private const string Gdal18DriverNamePrefix = "gdal_PICT18";
        
        private const string GdalPluginsFolderName = "gdalplugins";

        private const string RasterFormatsFileName = "RasterFormats.dat";

        // registry keys
        private const string SoftwareKey = "Software";
        private const string EsriKey = "ESRI";
        private const string DesktopKeyPrefix = "Desktop10.";
        /// <summary>
        /// Version is read first; RealVersion is only a fallback when Version is missing, not a
        /// string, or empty.
        /// </summary>
        private const string InstallDirValue = "InstallDir";
        private const string VersionValue = "Version";
        private const string RealVersionValue = "RealVersion";
        
        // defaults
        private const string BinFolderName = "bin";

        /// <summary>
        /// Returns true only when both the copy and the format registration succeed.
        /// </summary>
        public bool ConfigureGdal()
        {
            // find ArcMap bin/ directory
            string binDir = FindArcMapBinDirectory();
            if (string.IsNullOrEmpty(binDir))
            {
                return false;
            }

            // determine ArcMap version #
            Version version = GetArcMapVersion();
            if (version == null)
            {
                return false;
            }

            // Formats are registered only after the driver copy succeeded.
            if (CopyDriverTo(version, binDir))
            {
                return RegisterRasterFormats(binDir);
            }

            return false;
        }

        private Version GetArcMapVersion()
        {
            Version version = null;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SoftwareKey);
            if (key != null)
            {
                RegistryKey softwareKey = key;
                // The child handle stays valid after its parent is closed, so each parent is
                // released as soon as the next level is open.
                key = key.OpenSubKey(EsriKey);
                softwareKey.Close();
                if (key != null)
                {
                    // Subkeys are visited in the order GetSubKeyNames returns them, and the first
                    // matching one with a non-empty value wins.
                    string[] subkeys = key.GetSubKeyNames();
                    string versionString = null;
                    foreach (string subkeyName in subkeys)
                    {
                        // Case-insensitive ordinal prefix test, as registry key names ignore case: only
                        // keys whose names start with "Desktop10." are considered, so other major
                        // versions are never found.
                        if (subkeyName.IndexOf(DesktopKeyPrefix, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            RegistryKey subkey = key.OpenSubKey(subkeyName);
                            versionString = subkey.GetValue(VersionValue) as string;
                            if (string.IsNullOrEmpty(versionString))
                            {
                                versionString = subkey.GetValue(RealVersionValue) as string;
                            }
                            subkey.Close();
                            if (!string.IsNullOrEmpty(versionString))
                            {
                                break;
                            }
                        }
                    }
                    key.Close();
                    if (!string.IsNullOrEmpty(versionString))
                    {
                        // Version parsing needs at least major.minor; for example "10.2.1" gives
                        // Major 10 and Minor 2.
                        version = new Version(versionString);
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Returns InstallDir combined with "bin" only when that folder exists on disk, otherwise
        /// null, which makes ConfigureGdal stop.
        /// </summary>
        private string FindArcMapBinDirectory()
        {
            string arcMapBinFolder = null;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SoftwareKey);
            if (key != null)
            {
                RegistryKey softwareKey = key;
                key = key.OpenSubKey(EsriKey);
                softwareKey.Close();
                if (key != null)
                {
                    string[] subkeys = key.GetSubKeyNames();
                    string installDir = null;
                    foreach (string subkeyName in subkeys)
                    {
                        if (subkeyName.IndexOf(DesktopKeyPrefix, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            RegistryKey subkey = key.OpenSubKey(subkeyName);
                            installDir = subkey.GetValue(InstallDirValue) as string;
                            subkey.Close();
                            if (!string.IsNullOrEmpty(installDir))
                            {
                                break;
                            }
                        }
                    }
                    key.Close();
                    if (!string.IsNullOrEmpty(installDir))
                    {
                        string candidateDir = Path.Combine(installDir, BinFolderName);
                        if (Directory.Exists(candidateDir))
                        {
                            arcMapBinFolder = candidateDir;
                        }
                    }
                }
            }

            return arcMapBinFolder;
        }

        /// <summary>
        /// Accepts only major version 10, picks the source file by minor version, and looks for it
        /// beside the running executable.
        /// </summary>
        private bool CopyDriverTo(Version arcMapVersion, string arcMapBinFolder)
        {
            if (arcMapVersion.Major != 10)
            {
                return false;
            }

            string selfPath = Path.GetDirectoryName(Application.ExecutablePath);
            string driverFileName;
            if(arcMapVersion.Minor == 0) {
                driverFileName = string.Format("{0}.dll", Gdal16DriverNamePrefix);
                driverFileName = Path.Combine(selfPath, driverFileName);
            }
            else
            {
                driverFileName = string.Format("{0}_{1}_{2}.dll", Gdal18DriverNamePrefix, arcMapVersion.Major, arcMapVersion.Minor);
                driverFileName = Path.Combine(selfPath, driverFileName);
            }


            // determine paths to copy to
            string driverFolder = Path.Combine(arcMapBinFolder, GdalPluginsFolderName);
            string driverPath = Path.Combine(driverFolder, GdalDriverName);

            try
            {
                // CreateDirectory does nothing if the folder already exists, and the overwrite
                // flag replaces an earlier driver. Any exception, such as a missing source file or
                // denied access, becomes false.
                Directory.CreateDirectory(driverFolder);
                File.Copy(driverFileName, driverPath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Scans the file for each extension's attribute and appends only the entries not yet
        /// present, so running it again adds no duplicates.
        /// </summary>
        private bool RegisterRasterFormats(string arcMapBinFolder)
        {
            bool pmi = false, psi = false, pxi = false;
            try
            {
                string rasterFormatsPath = Path.Combine(arcMapBinFolder, RasterFormatsFileName);
                if (!string.IsNullOrEmpty(rasterFormatsPath))
                {
                    // first read the file to find existing entries
                    // NOTE: always open file as shared read
                    FileStream rasterFormatsInputStream = new FileStream(
                        rasterFormatsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Byte order mark detection is on, so a file saved in another Unicode encoding
                    // is still read correctly; 256 is the buffer size.
                    StreamReader rasterFormatsReader = new StreamReader(
                        rasterFormatsInputStream, Encoding.UTF8, true, 256);
                    String currentLine;
                    while ((currentLine = rasterFormatsReader.ReadLine()) != null)
                    {
                        // The match is case-insensitive and can sit anywhere in the line, and one
                        // line may set more than one flag.
                        if (currentLine.IndexOf("ex=\"*.pmi\"", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            pmi = true;
                        }
                        if (currentLine.IndexOf("ex=\"*.psi\"", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            psi = true;
                        }
                        if (currentLine.IndexOf("ex=\"*.pxi\"", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            pxi = true;
                        }
                    }
                    rasterFormatsReader.Close();
                }
                // When all three entries already exist nothing is written and the method still
                // returns true.
                if (!pmi || !psi || !pxi)
                {
                    FileStream rasterFormatsAppendStream = new FileStream(
                        rasterFormatsPath, FileMode.Append, FileAccess.Write, FileShare.Write);
                    rasterFormatsAppendStream.Close();
                    // Opened in append mode, so existing content is kept. Each entry starts with
                    // CRLF so it begins on its own line even if the file has no trailing newline.
                    StreamWriter rasterFormatsWriter = new StreamWriter(
                        rasterFormatsPath, true, Encoding.UTF8);
                    if (!pmi)
                    {
                        rasterFormatsWriter.Write("\r\n<e on=\"y\" nm=\"Jallenex Orthogonal Image\" ex=\"*.pmi\" et=\"PMI\" at=\"0x27\" />");
                    }
                    if (!psi)
                    {
                        rasterFormatsWriter.Write("\r\n<e on=\"y\" nm=\"Jallenex Oblique Image\" ex=\"*.psi\" et=\"PSI\" at=\"0x27\" />");
                    }
                    if (!pxi)
                    {
                        rasterFormatsWriter.Write("\r\n<e on=\"y\" nm=\"Jallenex External Image\" ex=\"*.pxi\" et=\"PXI\" at=\"0x27\" />");
                    }
                    rasterFormatsWriter.Close();
                }
                return true;
            }
            catch
            {
                // Any failure while reading or writing gives false, which ConfigureGdal passes on
                // as its result.
                return false;
            }
        }
    }
}
