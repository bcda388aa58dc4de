namespace DorbeLio
{
    internal class ImportHandler
    {
        /// <summary>
        /// Runs each enabled import whose update frequency has passed since its last run; unknown
        /// types are skipped.
        /// </summary>
        public static void StartImports(ILogger<Worker> logger, List<ImportSettings.Import> imports)
        {
            foreach (var import in imports)
            {
                if (import.ImportType is ImportSettings.ImportType.SQL or ImportSettings.ImportType.API
                    && import.Settings.Enable
                    && DateTime.Now >= import.LastRun.AddMinutes(import.Settings.UpdateFrequency))
                {
                    import.LastRun = DateTime.Now;
                    new ImportSQLOrAPI().Execute(logger, import);
                }
                else if (import.ImportType == ImportSettings.ImportType.File
                    && import.FileSettings.Enable
                    && DateTime.Now >= import.LastRun.AddMinutes(import.FileSettings.UpdateFrequency))
                {
                    import.LastRun = DateTime.Now;
                    new ImportFile().Execute(logger, import);
                }
            }
        }
    }
}
