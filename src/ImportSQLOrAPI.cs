/*
 * Runs one configured import from start to finish. Three schedule gates (hour window, weekend,
 * day-of-month range) can skip the run without logging anything. If the run goes ahead, the script
 * runs once per period, or once per entity and period when entities are listed, with the
 * placeholders replaced by quoted values. Each result table is reformatted and posted to the
 * remote API. An import-engine error stops the whole run, but a failed API send is only logged and
 * the loop moves on. One engine instance and one result object are shared by every iteration.
 */
using Elravik.Import;
using System.Text;

namespace DorbeLio
{
    internal class ImportSQLOrAPI
    {
        public void Execute(ILogger<Worker> logger, ImportSettings.Import importSetting)
        {
            // Exclude service within the excluded hours
            if (SQLAndAPIHandler.IsServiceWithinExcludedTimeSpan(importSetting))
            {
                // A skipped run returns before any logging, so neither the start nor the end
                // message appears.
                return;
            }

            // The weekend test is consulted only when this flag is set; otherwise Saturdays and
            // Sundays run like any other day.
            if (importSetting.Settings.ExcludeServiceOnWeekends)
            {
                // Exclude service on weekends
                if (SQLAndAPIHandler.IsWeekendDay())
                {
                    return;
                }
            }

            // Exclude service from day to day
            if (SQLAndAPIHandler.IsServiceWithinExcludedDayRange(importSetting))
            {
                return;
            }                      

            // Periods come back as yyyyMM strings, with the current month first when enabled and
            // then older months in order.
            List<string> periods = SQLAndAPIHandler.GetList(importSetting);
            List<string> entities = importSetting.Settings.Entities.ToList();

            // GetList returns an empty list only when the current period is off and the
            // retroactive count is not positive.
            if (periods.Count == 0)
            {
                logger.LogInformation("No periods to import for {importSetting.Name}", importSetting.Name);
                return;
            }

            logger.LogInformation("Start import process {import.Name}", importSetting.Name);

            // Both objects live for the whole run; ExecuteImport fills importResult, and its
            // ExceptionType is read after every call.
            var import = new Elravik.Import.Import();
            var importResult = new Elravik.Import.ImportResult();

            try
            {
                
                if (entities.Count > 0)
                {
                    foreach (var entity in entities)
                    {
                        foreach (var period in periods)
                        {
                            // The entity becomes a quoted SQL string literal with embedded single
                            // quotes doubled, e.g. AB'C becomes 'AB''C', and a null entry becomes
                            // ''. Replace swaps every exact, case-sensitive occurrence of the
                            // placeholder.
                            string script = importSetting.Script.Replace(importSetting.Settings.EntitiesParameterName, "'" + (entity ?? string.Empty).Replace("'", "''") + "'");
                            script = script.Replace(importSetting.Settings.PeriodParameterName, "'" + period + "'");

                            import.ExecuteImport(importResult, script, "", "", true);

                            // Exception in import engine
                            if (importResult.ExceptionType != 0)
                            {
                                // On an engine error the method returns at once: the remaining
                                // periods and entities are not run and the end message is not
                                // logged.
                                string errorMessage = GetImportEngineErrorMessage(importResult);                                

                                logger.LogError("Check import script:\r\n{error}", errorMessage);
                                return;
                            }

                            logger.LogInformation("Rows imported: {importResult.Result.Rows.Count}, Entity: {entity} Period: {Period}", importResult.Result.Rows.Count, entity, period);

                            try
                            {
                                // The table is replaced by whatever FixDataTableColumnFormat
                                // returns before it is sent.
                                importResult.Result = DataUtility.FixDataTableColumnFormat(importResult.Result);

                                string tokenUrl = importSetting.APISettings.TokenUrl;
                                string postApiUrl = importSetting.APISettings.ApiUrl;
                                string clientId = importSetting.APISettings.ClientId;
                                // The stored secret is decrypted again for every period inside the
                                // try, so a decryption failure is logged like a send failure and
                                // does not end the run.
                                string clientSecret = SecretEncryptionHandler.Decrypt(importSetting.APISettings.EncryptedClientSecret);

                                var postApiHandler = new PostApiHandler();
                                string response = postApiHandler.Execute(importResult.Result, tokenUrl, postApiUrl, clientId, clientSecret);

                                logger.LogInformation("Data sent to Elravik API with response: {response}", response);
                            }
                            catch (Exception exc)
                            {
                                // Send errors are caught per period, so one failed post does not
                                // stop the remaining periods and entities.
                                logger.LogError(exc, "Error sending data to Elravik API for import {importSetting.Name}", importSetting.Name);
                            }
                        }
                    }
                }
                else
                {
                    // With no entities, only the period placeholder is substituted; any entity
                    // placeholder in the script stays as literal text.
                    foreach (var period in periods)
                    {
                        string script = importSetting.Script.Replace(importSetting.Settings.PeriodParameterName, "'" + period + "'");

                        import.ExecuteImport(importResult, script, "", "", true);

                        // Exception in import engine
                        if (importResult.ExceptionType != 0)
                        {
                            string errorMessage = GetImportEngineErrorMessage(importResult);

                            logger.LogError("Check import script:\r\n{error}", errorMessage);
                            return;
                        }

                        logger.LogInformation("Rows imported: {importResult.Result.Rows.Count}, Period: {Period}", importResult.Result.Rows.Count, period);

                        try
                        {
                            importResult.Result = DataUtility.FixDataTableColumnFormat(importResult.Result);

                            string tokenUrl = importSetting.APISettings.TokenUrl;
                            string postApiUrl = importSetting.APISettings.ApiUrl;
                            string clientId = importSetting.APISettings.ClientId;
                            string clientSecret = SecretEncryptionHandler.Decrypt(importSetting.APISettings.EncryptedClientSecret);

                            var postApiHandler = new PostApiHandler();
                            string response = postApiHandler.Execute(importResult.Result, tokenUrl, postApiUrl, clientId, clientSecret);

                            logger.LogInformation("Data sent to Elravik API with response: {response}", response);
                        }
                        catch (Exception exc)
                        {
                            logger.LogError(exc, "Error sending data to Elravik API for import {importSetting.Name}", importSetting.Name);
                        }                        
                    }
                }

            }
            catch (Exception ex) 
            {
                // Exception in import engine
                if (importResult.ExceptionType != 0)
                {
                    // Reached for exceptions thrown out of ExecuteImport or other unguarded steps.
                    // If the shared result records an engine error its details are logged;
                    // otherwise only the exception message is logged, without a stack trace.
                    string errorMessage = GetImportEngineErrorMessage(importResult);

                    logger.LogError("Check import script or import file:\r\n{error}", errorMessage);
                }
                // Other exception
                else
                {
                    logger.LogError("{ex.Message}", ex.Message);
                }
            }

            // Logged after a complete run or after the outer catch, but not after the early
            // returns above.
            logger.LogInformation("End import process {import.Name}", importSetting.Name);
        }

        /// <summary>
        /// Builds a multi-line error text based on ExceptionType. General gives the message and
        /// info; Method gives the message, method type, row, column and the offending content in
        /// quotes; any other type yields an empty string. Trim drops the trailing newline left by
        /// the last AppendLine.
        /// </summary>
        internal static string GetImportEngineErrorMessage(ImportResult importResult)
        {
            StringBuilder sb = new();

            if (importResult.ExceptionType == ImportResult.Exception.General)
            {
                sb.AppendLine("General exception: " + importResult.GeneralException.ExceptionMessage);
                sb.AppendLine("General exception info: " + importResult.GeneralException.Info);
            }

            if (importResult.ExceptionType == ImportResult.Exception.Method)
            {
                sb.AppendLine("Method exception: " + importResult.MethodException.ExceptionMessage);
                sb.AppendLine("Method type: " + importResult.MethodException.MethodType);
                // ErrorRow is shown one-based, so an ErrorRow of 0 prints Row: 1.
                sb.AppendLine("Row: " + (importResult.MethodException.ErrorRow + 1));
                sb.AppendLine("Column: " + importResult.MethodException.Column);
                sb.AppendLine("Content: '" + importResult.MethodException.Content + "'");
            }

            return sb.ToString().Trim();
        }
    }
}
