/*
 * Stores the full list of imports as one JSON file in a fixed folder under the machine-wide
 * application data directory. SaveSettings creates the folder if needed and overwrites the file;
 * LoadSettings returns an empty list when no file exists.
 */
using System.IO;
using System.Text.Json;

namespace DorbeLio
{
    internal class ImportSettingsHandler
    {
        public static void SaveSettings(List<ImportSettings.Import> settings)
        {
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Elravik API Connect",
                "settings.json");

            Directory.CreateDirectory(Path.GetDirectoryName(appDataPath));
            File.WriteAllText(appDataPath, JsonSerializer.Serialize(settings));
        }

        public static List<ImportSettings.Import> LoadSettings()
        {
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Elravik API Connect",
                "settings.json");

            if (File.Exists(appDataPath))
            {
                string json = File.ReadAllText(appDataPath);
                // A missing required Name, Type or Script makes deserialization throw.
                return JsonSerializer.Deserialize<List<ImportSettings.Import>>(json);
            }

            return new();
        }
    }
}
