using DorbeLio;

// set-secret "<import name>" "<secret>": stores the import's client secret (encrypted) and exits
if (args is ["set-secret", string name, string secret])
{
    var imports = ImportSettingsHandler.LoadSettings();
    var import = imports.Find(import => import.Name == name);
    if (import is null)
    {
        Console.WriteLine($"No import named \"{name}\" exists; nothing was changed.");
        return;
    }

    import.APISettings.ClientSecret = secret;
    ImportSettingsHandler.SaveSettings(imports);
    Console.WriteLine($"Client secret of \"{name}\" saved.");
    return;
}

var builder = Host.CreateApplicationBuilder(args);
// A no-op outside Windows
builder.Services.AddWindowsService(options => options.ServiceName = "Elravik API Connect");
builder.Services.AddHostedService<Worker>();

builder.Build().Run();
