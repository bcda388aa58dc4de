// Stand-in for the Elravik import engine: SQL scripts run on PostgreSQL through Npgsql, files are read as
// delimited text.
using Npgsql;

namespace Elravik.Import
{
    public class Import
    {
        /// <summary>
        /// SQL import: the script's first line is the connection string, the rest is the SQL.
        /// File import: the script's first line is the delimiter, the file's first line the column names.
        /// The fourth argument is not used.
        /// </summary>
        public void ExecuteImport(ImportResult importResult, string script, string importFile, string parameters, bool sqlImport)
        {
            importResult.ExceptionType = ImportResult.Exception.None;
            importResult.Result = new();
            importResult.GeneralException = new();
            importResult.MethodException = new();

            string[] scriptLines = script.Split('\n', 2);
            string firstLine = scriptLines[0].TrimEnd('\r');
            string sql = scriptLines.Length > 1 ? scriptLines[1] : string.Empty;

            try
            {
                if (sqlImport)
                {
                    using var connection = new NpgsqlConnection(firstLine);
                    connection.Open();
                    using var command = new NpgsqlCommand(sql, connection);
                    using var reader = command.ExecuteReader();
                    importResult.Result.Load(reader);
                }
                else
                {
                    ReadDelimitedFile(importResult, firstLine, importFile);
                }
            }
            catch (Exception ex)
            {
                importResult.ExceptionType = ImportResult.Exception.General;
                importResult.GeneralException.ExceptionMessage = ex.Message;
                importResult.GeneralException.Info = sqlImport ? sql : importFile;
            }
        }

        private static void ReadDelimitedFile(ImportResult importResult, string delimiter, string importFile)
        {
            string[] lines = File.ReadAllLines(importFile);
            string[] columns = lines[0].Split(delimiter);

            foreach (string column in columns)
            {
                importResult.Result.Columns.Add(column);
            }

            for (int row = 1; row < lines.Length; row++)
            {
                string[] fields = lines[row].Split(delimiter);

                if (fields.Length != columns.Length)
                {
                    importResult.ExceptionType = ImportResult.Exception.Method;
                    importResult.MethodException.ExceptionMessage = $"Expected {columns.Length} fields, found {fields.Length}";
                    importResult.MethodException.MethodType = "Delimited";
                    importResult.MethodException.ErrorRow = row;
                    importResult.MethodException.Column = fields.Length;
                    importResult.MethodException.Content = lines[row];
                    return;
                }

                importResult.Result.Rows.Add(fields);
            }
        }
    }
}
