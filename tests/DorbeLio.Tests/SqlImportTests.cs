using Npgsql;
using static DorbeLio.Tests.TestSupport;

namespace DorbeLio.Tests
{
    public class SqlImportTests
    {
        private const string BalancesScript = Database + "\nSELECT entity, period, account, amount, booked FROM balances WHERE entity = @Entity AND period = @Period ORDER BY amount";

        [Fact]
        public void DueImportPostsEachEntityAndPeriodOnce()
        {
            string current = DateTime.Today.ToString("yyyyMM");
            string previous = DateTime.Today.AddMonths(-1).ToString("yyyyMM");
            using (var connection = new NpgsqlConnection(Database))
            {
                connection.Open();
                new NpgsqlCommand("DROP TABLE IF EXISTS balances; CREATE TABLE balances (entity text, period text, account text, amount numeric, booked date)", connection).ExecuteNonQuery();
                foreach (var (entity, period, count) in new[] { ("E1", current, 2), ("E1", previous, 1), ("E2", current, 1), ("E2", previous, 3), ("E3", current, 5) })
                {
                    using var insert = new NpgsqlCommand("INSERT INTO balances SELECT @entity, @period, '1910', n * 1.5, CURRENT_DATE FROM generate_series(1, @count) n", connection);
                    insert.Parameters.AddWithValue("entity", entity);
                    insert.Parameters.AddWithValue("period", period);
                    insert.Parameters.AddWithValue("count", count);
                    insert.ExecuteNonQuery();
                }
            }

            var import = NewImport("NPG", BalancesScript);
            import.Settings.SendCurrentPeriod = true;
            import.Settings.NumberOfPeriodsRetroactively = 1;
            import.Settings.Entities = new(["E1", "E2"]);
            var logger = new ListLogger();
            DateTime before = DateTime.Now;

            ImportHandler.StartImports(logger, [import]);

            Assert.Equal(new[] { 2, 1, 1, 3 }.Select(count => $"Data sent to Elravik API with response: {{\"received\":{count}}}"), Responses(logger));
            Assert.InRange(import.LastRun, before, DateTime.Now);

            // Not due again until the update frequency has passed
            int lines = logger.Lines.Count;
            ImportHandler.StartImports(logger, [import]);
            Assert.Equal(lines, logger.Lines.Count);
        }

        [Fact]
        public void FailingScriptLogsTheEngineMessageAndPostsNothing()
        {
            var logger = new ListLogger();

            new ImportSQLOrAPI().Execute(logger, NewImport("NPG", Database + "\nSELECT * FROM no_such_table WHERE period = @Period"));

            string error = Assert.Single(logger.Lines, line => line.StartsWith("Check import script:"));
            Assert.Contains("General exception: 42P01: relation \"no_such_table\" does not exist", error);
            Assert.Empty(Responses(logger));
        }

        [Fact]
        public void RefusedTokenIsLoggedAsSendError()
        {
            var logger = new ListLogger();

            new ImportSQLOrAPI().Execute(logger, NewImport("NPG", Database + "\nSELECT @Period AS period", "wrong"));

            Assert.Contains("Error sending data to Elravik API for import Balances", logger.Lines);
            Assert.Empty(Responses(logger));
        }

        [Fact]
        public void UnknownTypesAndDisabledImportsAreSkipped()
        {
            var unknown = NewImport("mssql", Database + "\nSELECT 1");
            var disabled = NewImport("NPG", Database + "\nSELECT 1");
            disabled.Settings.Enable = false;
            DateTime lastRun = unknown.LastRun = disabled.LastRun = DateTime.Now.AddDays(-1);
            var logger = new ListLogger();

            ImportHandler.StartImports(logger, [unknown, disabled]);

            Assert.Empty(logger.Lines);
            Assert.Equal(lastRun, unknown.LastRun);
            Assert.Equal(lastRun, disabled.LastRun);
        }
    }
}
