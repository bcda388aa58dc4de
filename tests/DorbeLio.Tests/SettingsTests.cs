using System.Text.Json.Nodes;

namespace DorbeLio.Tests
{
    /// <summary>
    /// Works on the machine's real settings file and puts back what was there.
    /// </summary>
    public class SettingsTests
    {
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Elravik API Connect", "settings.json");

        private static void KeepingSettingsFile(Action test)
        {
            string? saved = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;
            try
            {
                test();
            }
            finally
            {
                if (saved is null)
                    File.Delete(SettingsPath);
                else
                    File.WriteAllText(SettingsPath, saved);
            }
        }

        [Fact]
        public void SecretIsSavedOnlyInEncryptedForm() => KeepingSettingsFile(() =>
        {
            var import = TestSupport.NewImport("NPG", "script", "s3cret-value");
            ImportSettingsHandler.SaveSettings([import]);

            string json = File.ReadAllText(SettingsPath);
            Assert.DoesNotContain("s3cret-value", json);
            var stored = JsonNode.Parse(json)![0]!["APISettings"]!;
            Assert.Equal(import.APISettings.EncryptedClientSecret, (string?)stored["EncryptedClientSecret"]);
            Assert.Equal("s3cret-value", Assert.Single(ImportSettingsHandler.LoadSettings()).APISettings.ClientSecret);

            // A secret this machine did not encrypt fails the load
            stored["EncryptedClientSecret"] = Convert.ToBase64String(new byte[40]);
            File.WriteAllText(SettingsPath, stored.Root.ToJsonString());
            Assert.ThrowsAny<Exception>(() => ImportSettingsHandler.LoadSettings());
        });
    }
}
