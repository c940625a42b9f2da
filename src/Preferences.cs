/*
 * Holds the two spacing values used for layout and stores them in a small key=value text file.
 * Load and Save each work out the file path again, and that step creates the folder if it is
 * missing. Load falls back to the defaults when the file is absent or an exception is thrown. It
 * clamps each value it reads into range. Save writes both values with invariant-culture
 * formatting, so Load can parse them again.
 */
namespace RatsNest;

using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Represents the preferences for ratsnest layout
/// </summary>
public class Preferences
{
    /// <summary>
    /// Default is 100. When read from the file, the value is limited to the range 20–500.
    /// </summary>
    public double HorizontalSpacing { get; set; } = 100;
    /// <summary>
    /// Default is 80. When read from the file, the value is limited to the range 20–300.
    /// </summary>
    public double VerticalSpacing { get; set; } = 80;

    private static string GetPreferencesFilePath()
    {
        // Get the base Rhino application data path
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string basePath = Path.Combine(appData, "McNeel", "Rhinoceros");

        // Try to find an existing Rhino version folder
        string? found = null;
        // Versions are checked newest first, so when both 8.0 and 7.0 exist, 8.0 wins.
        string[] versions = { "8.0", "7.0", "6.0" };
        foreach (string version in versions)
        {
            string candidate = Path.Combine(basePath, version, "Plug-ins", "RatsNest");
            // The check is made on the version's Plug-ins folder, not on the RatsNest folder,
            // which may not exist yet.
            string parentDir = Path.GetDirectoryName(candidate)!;
            if (Directory.Exists(parentDir))
            {
                found = candidate;
                break;
            }
        }

        // Fall back to a folder directly under the base path
        if (found == null)
        {
            found = Path.Combine(basePath, "RatsNest");
        }

        // Does nothing when the folder already exists. Because of this step, Load can create an
        // empty folder.
        Directory.CreateDirectory(found);
        return Path.Combine(found, "preferences.txt");
    }

    public static Preferences Load()
    {
        try
        {
            string prefsPath = GetPreferencesFilePath();
            if (File.Exists(prefsPath))
            {
                var prefs = new Preferences();
                string[] lines = File.ReadAllLines(prefsPath);
                foreach (string line in lines)
                {
                    // Blank lines and lines that start with '#' are skipped, which includes the
                    // header line that Save writes.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    string[] parts = line.Split('=');
                    // A line with a second '=' splits into three parts and is ignored. Unknown
                    // keys are also ignored.
                    if (parts.Length == 2)
                    {
                        string key = parts[0].Trim();
                        string value = parts[1].Trim();

                        // A value that cannot be parsed leaves the default in place. For example,
                        // "HorizontalSpacing=600" becomes 500, and "VerticalSpacing=5" becomes 20.
                        if (key == "HorizontalSpacing" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double h))
                            prefs.HorizontalSpacing = Math.Max(20, Math.Min(500, h));
                        else if (key == "VerticalSpacing" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                            prefs.VerticalSpacing = Math.Max(20, Math.Min(300, v));
                    }
                }
                return prefs;
            }
        }
        catch (Exception ex)
        {
            // Errors are only sent to debug output, and the caller still gets a usable default
            // instance.
            System.Diagnostics.Debug.WriteLine("Error loading preferences: " + ex.Message);
        }
        return new Preferences();
    }

    public void Save()
    {
        try
        {
            string prefsPath = GetPreferencesFilePath();
            string[] lines = new[]
            {
                "# RatsNest Preferences",
                "HorizontalSpacing=" + HorizontalSpacing.ToString(CultureInfo.InvariantCulture),
                "VerticalSpacing=" + VerticalSpacing.ToString(CultureInfo.InvariantCulture)
            };
            // Overwrites the whole file with the header and both current values.
            File.WriteAllLines(prefsPath, lines);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Error saving preferences: " + ex.Message);
        }
    }
}
