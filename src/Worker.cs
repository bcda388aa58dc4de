/*
 * Hosted background loop that loads the imports once, then every second passes that same list to
 * ImportHandler.StartImports until the host stops.
 */
using Microsoft.Extensions.Hosting;

namespace DorbeLio
{
    public class Worker(ILogger<Worker> logger) : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            List<ImportSettings.Import>? imports = null;

            while (!stoppingToken.IsCancellationRequested)
            {
                // Settings are read only on the first pass, so edits to the file are not picked up
                // while running.
                if (imports is null) {
                    imports = ImportSettingsHandler.LoadSettings();
                }
                await Task.Delay(1000, stoppingToken);

                ImportHandler.StartImports(logger, imports);

            }
        }
    }
}
