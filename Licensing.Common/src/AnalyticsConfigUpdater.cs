/*
 * Keeps the analytics consent setting and two GUID identifier lines in the OBROTRO.opt file,
 * inside the folder named by the License registry value, and reads the consent back.
 * ReadAndUpdateAnalyticsPreferences turns the user's AnalyticsOptIn preference into a "#OBROTRO
 * CEIP " line. It then rewrites the existing file, dropping the marker lines it intends to
 * replace, and appends whichever CEIP, LSINFO and LSINFO_UNID lines are still needed.
 * ReadOptionFileAnalytics maps the token on the file's first CEIP line back to an AnalyticsOptIn
 * value. Both methods find the folder through the same registry key, passing the native and the
 * Wow6432Node path to RegistryHelper, and neither parses files of 10240 bytes or more.
 */
using System;

namespace Licensing.Common
{
    using System.IO;
    using System.Security;
    using System.Text;
    using Microsoft.Win32;

    /// <summary>
    /// Utility class to update/create .opt file and update registry entries corresponding to analytics
    /// </summary>
    public class AnalyticsConfigUpdater
    {
        /// <summary>
        /// Entry point for updating Analytics optin
        /// </summary>
        /// <returns></returns>
        public static OperationResult ReadAndUpdateAnalyticsPreferences()
        {
            // A registry failure sets a RegistryReadFailure result on the ResultHandler and
            // returns early, so no file is touched.
            Log.TraceEntryExit("ReadAndUpdateAnalyticsPreferences Entry");
            var baseLicenseDataPath = string.Empty;
            string trimmedBaseLicenseDataPath = string.Empty;
            // Get License file path from registry
            using (var registryHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!registryHelper.OpenSubKey("SOFTWARE\\FLEXlm license manager\\obrotro licensing", "SOFTWARE\\Wow6432Node\\FLEXlm license manager\\obrotro licensing", false))
                {
                    Log.TraceError("Unable to open registry key {0} for ObrotroLicensing", "SOFTWARE\\FLEXlm license manager\\obrotro licensing");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, "SOFTWARE\\FLEXlm license manager\\obrotro licensing");
                    return OperationResult.RegistryReadFailure;
                }
                if (!registryHelper.GetValue("License", out baseLicenseDataPath))
                {
                    Log.TraceError("Unable to read registry value {0}\\{1}", "SOFTWARE\\FLEXlm license manager\\obrotro licensing", "License");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, "SOFTWARE\\FLEXlm license manager\\obrotro licensing\\License");
                    return OperationResult.RegistryReadFailure;
                }
                // Semicolons in the registry value become backslashes, so "C:;Licenses;" turns
                // into "C:\Licenses\", which is then used as the folder for OBROTRO.opt.
                baseLicenseDataPath = baseLicenseDataPath.Replace(';', '\\');
                // Drops the last character, so "C:\Licenses\" becomes "C:\Licenses"; here the
                // trimmed form is only written to the log.
                trimmedBaseLicenseDataPath = baseLicenseDataPath.Remove(baseLicenseDataPath.Length - 1);
                Log.TraceInfo("ReadAnalyticsDataFromFile: License File Location : {0} and License File location trimmed {1}", baseLicenseDataPath, trimmedBaseLicenseDataPath);
            }
            // Get CEIP option to write
            string ceipOptionToWrite = "#OBROTRO CEIP ";
            // Each known preference maps to a four-letter token after the CEIP marker. A null
            // preference or any other value matches no branch and yields "EMPTY".
            if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference == AnalyticsOptIn.None)
            {
                ceipOptionToWrite += "NONE";
            }
            else if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference == AnalyticsOptIn.Unidentified)
            {
                ceipOptionToWrite += "UNID";
            }
            else if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference == AnalyticsOptIn.Anonymous)
            {
                ceipOptionToWrite += "UNID"; //ANON is deprecated so if found replace it with UNID
            }
            else if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference == AnalyticsOptIn.Diagnostic)
            {
                ceipOptionToWrite += "DIAG";
            }
            else
            {
                ceipOptionToWrite += "EMPTY";
            }
            Log.TraceInfo("CEIP option to be written in File {0}", ceipOptionToWrite);
            // Read the existing file if exists and update it
            try
            {
                string optFilePath = Path.Combine(baseLicenseDataPath, "OBROTRO.opt");
                // The three flags start true and are cleared only when a usable line is found
                // while reading. A missing or oversized file therefore gets all three lines
                // appended, including a "#OBROTRO CEIP EMPTY" line when the preference maps to
                // EMPTY.
                bool needsNewCeip = true;
                bool needsNewLSINFO = true;
                bool needsNewLSINFO_UNID = true;
                FileInfo optFileInfo = new FileInfo(optFilePath);
                if (optFileInfo.Exists)
                {
                    // Files of 10240 bytes or more are not parsed but emptied outright. The appends
                    // below then write the CEIP and ID lines, as for a missing file.
                    if (optFileInfo.Length < 10240L)
                    {
                        StringBuilder fileContent = new StringBuilder();
                        // With an EMPTY option no new CEIP line is appended to an existing small
                        // file. Any CEIP line already there survives only if the test on the
                        // preference below keeps it.
                        if (ceipOptionToWrite.Contains("EMPTY"))
                        {
                            Log.TraceInfo("Setting needsNewCeip to False as Found Empty");
                            needsNewCeip = false;
                        }

                        // Every line is either copied into fileContent or dropped with continue,
                        // and dropping a marker line is how it gets replaced. The file is read
                        // completely and closed before WriteAllText overwrites it with the
                        // filtered content.
                        using (StreamReader optFileReader = new StreamReader(optFilePath))
                        {
                            string line;
                            while ((line = optFileReader.ReadLine()) != null)
                            {
                                // The trailing space in each marker keeps "#OBROTRO LSINFO " from
                                // matching the "_UNID" and "_ANON" lines, because those have an
                                // underscore after LSINFO. The marker may appear anywhere in a
                                // line that starts with '#'.
                                if (line.StartsWith("#") && line.Contains("#OBROTRO CEIP "))
                                {
                                    int ceipFieldStart = line.IndexOf("#OBROTRO CEIP ") + "#OBROTRO CEIP ".Length;
                                    Log.TraceInfo("Found CEIP option {0}", line.Substring(ceipFieldStart));
                                    // An old CEIP line is kept only when the preference is null
                                    // and the line holds a known token. In every other case it is
                                    // dropped, and the newly built option line is appended after
                                    // the loop if needsNewCeip is still true.
                                    if (InstallationEnvironment.UserPrefs.AnalyticsOptInPreference == null &&
                                        (line.Contains("NONE") || line.Contains("ANON") || line.Contains("UNID") || line.Contains("DIAG")))
                                    {
                                        needsNewCeip = false;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else if (line.StartsWith("#") && line.Contains("#OBROTRO LSINFO "))
                                {
                                    int guidStart = line.IndexOf("#OBROTRO LSINFO ") + "#OBROTRO LSINFO ".Length;
                                    Log.TraceInfo("Found LSINFO GUID {0}", line.Substring(guidStart));
                                    // In Install mode every existing LSINFO line is dropped, so
                                    // needsNewLSINFO stays true and a freshly generated GUID
                                    // replaces it.
                                    if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        // The 32 characters after the marker must parse as a GUID
                                        // in "N" form (32 hex digits, no hyphens). A shorter line
                                        // makes Substring throw. Either failure drops the line, so
                                        // a new GUID is written later.
                                        Guid.ParseExact(line.Substring(guidStart, 32), "N");
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.TraceError("LSINFO guid read failed {0}", exception.ToString());
                                        continue;
                                    }
                                    // Reaching this point keeps the line and suppresses a new
                                    // LSINFO. Several valid LSINFO lines would all be kept.
                                    needsNewLSINFO = false;
                                }
                                else if (line.StartsWith("#") && line.Contains("#OBROTRO LSINFO_UNID "))
                                {
                                    int guidStart = line.IndexOf("#OBROTRO LSINFO_UNID ") + "#OBROTRO LSINFO_UNID ".Length;
                                    Log.TraceInfo("Found LSINFO_UNID GUID {0}", line.Substring(guidStart));

                                    // Install mode drops the existing LSINFO_UNID line, so a new
                                    // GUID is appended in its place.
                                    if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        Guid.ParseExact(line.Substring(guidStart, 32), "N");
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.TraceError("LSINFO_UNID guid read failed {0}", exception.ToString());
                                        continue;
                                    }
                                    needsNewLSINFO_UNID = false;
                                }
                                // Replacing ANON with UNID
                                else if (line.StartsWith("#") && line.Contains("#OBROTRO LSINFO_ANON "))
                                {
                                    int guidStart = line.IndexOf("#OBROTRO LSINFO_ANON ") + "#OBROTRO LSINFO_ANON ".Length;
                                    Log.TraceInfo("Replacing LSINFO_ANON with LSINFO_UNID");
                                    // The line is renamed before validation, so a valid one is
                                    // written back under LSINFO_UNID with its GUID unchanged.
                                    // guidStart, computed before the rename, still points at the
                                    // GUID because both tags are eleven characters long.
                                    line = line.Replace("LSINFO_ANON", "LSINFO_UNID");
                                    Log.TraceInfo("Found LSINFO_UNID GUID {0}", line.Substring(guidStart));

                                    if (InstallationEnvironment.LaunchMode == LaunchMode.Install)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        var guid = line.Substring(guidStart, 32);
                                        Log.TraceInfo("GUID string for LSINFO_UNID GUID is {0}", guid);

                                        Guid.ParseExact(guid, "N");
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.TraceError("LSINFO_UNID guid read failed {0}", exception.ToString());
                                        continue;
                                    }
                                    needsNewLSINFO_UNID = false;
                                }

                                // Lines with no marker are copied back unchanged, in their
                                // original order.
                                fileContent.AppendLine(line);
                            }
                            optFileReader.Close();
                        }
                        File.WriteAllText(optFilePath, fileContent.ToString());
                    }
                    else
                    {
                        File.WriteAllText(optFilePath, string.Empty);
                    }
                }

                // The needed lines are appended in a fixed order (CEIP, then LSINFO, then
                // LSINFO_UNID), each through its own writer. File.AppendText creates the file when
                // it does not exist.
                if (needsNewCeip)
                {
                    Log.TraceInfo("Writing new CEIP {0}", ceipOptionToWrite);
                    using (StreamWriter sw = File.AppendText(optFilePath))
                    {
                        sw.WriteLine(ceipOptionToWrite);
                    }
                }
                if (needsNewLSINFO)
                {
                    Log.TraceInfo("Writing new LSINFO");
                    // Guid.ToString("N") gives the same 32-hex-digit form that the reader above
                    // validates on the next run.
                    var guidOptionToWrite = "#OBROTRO LSINFO " + Guid.NewGuid().ToString("N");
                    using (StreamWriter sw = File.AppendText(optFilePath))
                    {
                        sw.WriteLine(guidOptionToWrite);
                    }
                }
                if (needsNewLSINFO_UNID)
                {
                    Log.TraceInfo("Writing new LSINFO_UNID");
                    var guidOption_UNIDToWrite = "#OBROTRO LSINFO_UNID " + Guid.NewGuid().ToString("N");
                    using (StreamWriter sw = File.AppendText(optFilePath))
                    {
                        sw.WriteLine(guidOption_UNIDToWrite);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any file error is only logged, and the method still reaches the Success return
                // below; only the registry failures report something else.
                Log.TraceError("ReadAnalyticsDataFromFile exception {0}", exception.ToString());
            }
            Log.TraceEntryExit("ReadAndUpdateAnalyticsPreferences Done");

            return OperationResult.Success;
        }

        /// <summary>
        /// Gets and returns the AnalyticsOptInSetting from the file
        /// </summary>
        public static AnalyticsOptIn ReadOptionFileAnalytics()
        {
            // Uses the same registry lookup and path derivation as
            // ReadAndUpdateAnalyticsPreferences, but returns None instead of RegistryReadFailure
            // when the key or value cannot be read.
            var baseLicenseDataPath = string.Empty;
            string trimmedBaseLicenseDataPath = string.Empty;
            AnalyticsOptIn optInFromFile = AnalyticsOptIn.Empty;
            // Get License file path from registry
            using (var registryHelper = new RegistryHelper(Registry.LocalMachine))
            {
                if (!registryHelper.OpenSubKey("SOFTWARE\\FLEXlm license manager\\obrotro licensing", "SOFTWARE\\Wow6432Node\\FLEXlm license manager\\obrotro licensing", false))
                {
                    Log.TraceError("Unable to open registry key {0} for ObrotroLicensing", "SOFTWARE\\FLEXlm license manager\\obrotro licensing");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, "SOFTWARE\\FLEXlm license manager\\obrotro licensing");
                    return AnalyticsOptIn.None;
                }
                if (!registryHelper.GetValue("License", out baseLicenseDataPath))
                {
                    Log.TraceError("Unable to read registry value {0}\\{1}", "SOFTWARE\\FLEXlm license manager\\obrotro licensing", "License");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.RegistryReadFailure, "SOFTWARE\\FLEXlm license manager\\obrotro licensing\\License");
                    return AnalyticsOptIn.None;
                }
                baseLicenseDataPath = baseLicenseDataPath.Replace(';', '\\');
                trimmedBaseLicenseDataPath = baseLicenseDataPath.Remove(baseLicenseDataPath.Length - 1);
                Log.TraceInfo("ReadOptionFileAnalytics: License File Location : {0} and License File location trimmed {1}", baseLicenseDataPath, trimmedBaseLicenseDataPath);
                // Read the existing file if exists and update it

                string optFilePath = Path.Combine(baseLicenseDataPath, "OBROTRO.opt");
                FileInfo optFileInfo = new FileInfo(optFilePath);
                // A missing file or one of 10240 bytes or more skips reading and falls through to
                // the exception at the end.
                if (optFileInfo.Exists && optFileInfo.Length < 10240L)
                {
                    using (StreamReader optFileReader = new StreamReader(optFilePath))
                    {
                        string line;
                        while ((line = optFileReader.ReadLine()) != null)
                        {
                            if (line.StartsWith("#") && line.Contains("#OBROTRO CEIP "))
                            {
                                int ceipFieldStart = line.IndexOf("#OBROTRO CEIP ") + "#OBROTRO CEIP ".Length;
                                Log.TraceInfo("Found CEIP option {0}", line.Substring(ceipFieldStart));
                                // Only the first CEIP line decides the result. UNID is tested
                                // before DIAG, so a line containing both yields Unidentified. ANON
                                // also maps to Unidentified. A line with none of the tokens
                                // returns the initial Empty.
                                if (line.Contains("UNID") || line.Contains("ANON"))
                                {
                                    optInFromFile = AnalyticsOptIn.Unidentified;
                                }
                                else if (line.Contains("DIAG"))
                                {
                                    optInFromFile = AnalyticsOptIn.Diagnostic;
                                }
                                else if (line.Contains("NONE"))
                                {
                                    optInFromFile = AnalyticsOptIn.None;
                                }
                                return optInFromFile;
                            }                            
                        }
                    }
                }
            }
            // Reached when the file is missing, too large, or has no CEIP line, so callers must
            // handle MissingFieldException as the absence of a stored setting.
            throw new MissingFieldException();
        }
    }
}
