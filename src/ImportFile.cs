namespace DorbeLio
{
    internal class ImportFile
    {
        /// <summary>
        /// Runs each file in the import path that matches the filter through the engine, posts its
        /// rows and moves it to the archive path; a file the engine refuses stays where it is.
        /// </summary>
        public void Execute(ILogger<Worker> logger, ImportSettings.Import importSetting)
        {
            string importPath = importSetting.FileSettings.ImportPath;

            if (!Directory.Exists(importPath))
            {
                logger.LogError("Import path '{importPath}' of import {importSetting.Name} does not exist", importPath, importSetting.Name);
                return;
            }

            logger.LogInformation("Start import process {import.Name}", importSetting.Name);

            var import = new Elravik.Import.Import();
            var importResult = new Elravik.Import.ImportResult();

            try
            {
                foreach (var filePath in Directory.GetFiles(importPath, importSetting.FileSettings.FileFilter))
                {
                    import.ExecuteImport(importResult, importSetting.Script, filePath, "", false);

                    // Exception in import engine
                    if (importResult.ExceptionType != 0)
                    {
                        string errorMessage = ImportSQLOrAPI.GetImportEngineErrorMessage(importResult);

                        logger.LogError("Check import script or import file {filePath}:\r\n{error}", filePath, errorMessage);
                        continue;
                    }

                    logger.LogInformation("Rows imported: {importResult.Result.Rows.Count}, File: {filePath}", importResult.Result.Rows.Count, filePath);

                    try
                    {
                        importResult.Result = DataUtility.FixDataTableColumnFormat(importResult.Result);

                        string clientSecret = SecretEncryptionHandler.Decrypt(importSetting.APISettings.EncryptedClientSecret);

                        var postApiHandler = new PostApiHandler();
                        string response = postApiHandler.Execute(importResult.Result, importSetting.APISettings.TokenUrl, importSetting.APISettings.ApiUrl, importSetting.APISettings.ClientId, clientSecret);

                        logger.LogInformation("Data sent to Elravik API with response: {response}", response);
                    }
                    catch (Exception exc)
                    {
                        logger.LogError(exc, "Error sending data to Elravik API for import {importSetting.Name}", importSetting.Name);
                        continue;
                    }

                    // Posted: the file moves to the archive
                    Directory.CreateDirectory(importSetting.FileSettings.ArchiveImportPath);
                    File.Move(filePath, Path.Combine(importSetting.FileSettings.ArchiveImportPath, Path.GetFileName(filePath)), true);
                }
            }
            catch (Exception ex)
            {
                logger.LogError("{ex.Message}", ex.Message);
            }

            logger.LogInformation("End import process {import.Name}", importSetting.Name);
        }
    }
}
