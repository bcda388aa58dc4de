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
        public void SetSecretSavesItOnlyInEncryptedForm() => KeepingSettingsFile(() =>
        {
            ImportSettingsHandler.SaveSettings([TestSupport.NewImport("NPG", "script", "")]);

            typeof(Worker).Assembly.EntryPoint!.Invoke(null, [new[] { "set-secret", "Balances", "s3cret-value" }]);

            string json = File.ReadAllText(SettingsPath);
            Assert.DoesNotContain("s3cret-value", json);
            var stored = JsonNode.Parse(json)![0]!["APISettings"]!;
            Assert.NotEmpty((string)stored["EncryptedClientSecret"]!);
            Assert.Equal("s3cret-value", Assert.Single(ImportSettingsHandler.LoadSettings()).APISettings.ClientSecret);

            // An unknown import name changes nothing
            typeof(Worker).Assembly.EntryPoint!.Invoke(null, [new[] { "set-secret", "Nope", "x" }]);
            Assert.Equal(json, File.ReadAllText(SettingsPath));

            // A secret this machine did not encrypt fails the load
            stored["EncryptedClientSecret"] = Convert.ToBase64String(new byte[40]);
            File.WriteAllText(SettingsPath, stored.Root.ToJsonString());
            Assert.ThrowsAny<Exception>(() => ImportSettingsHandler.LoadSettings());
        });
    }
}
