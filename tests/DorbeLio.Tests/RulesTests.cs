using System.Data;
using System.Globalization;
using static DorbeLio.Tests.TestSupport;

namespace DorbeLio.Tests
{
    public class RulesTests
    {
        private static ImportSettings.Import ImportWith(Action<ImportSettings.Settings> set)
        {
            var import = NewImport("NPG", Database + "\nSELECT 1");
            set(import.Settings);
            return import;
        }

        [Fact]
        public void HourWindowIncludesFromExcludesToAndWrapsPastMidnight()
        {
            int hour = DateTime.Now.Hour;
            ImportSettings.Import Window(int from, int to) => ImportWith(settings =>
            {
                settings.ExcludeServiceFrom = (ImportSettings.HourOption)((from + 24) % 24);
                settings.ExcludeServiceTo = (ImportSettings.HourOption)((to + 24) % 24);
            });

            Assert.True(SQLAndAPIHandler.IsServiceWithinExcludedTimeSpan(Window(hour, hour + 1)));
            Assert.False(SQLAndAPIHandler.IsServiceWithinExcludedTimeSpan(Window(hour + 1, hour)));
            Assert.True(SQLAndAPIHandler.IsServiceWithinExcludedTimeSpan(Window(hour, hour - 1)));
            Assert.False(SQLAndAPIHandler.IsServiceWithinExcludedTimeSpan(Window(hour, hour)));
        }

        [Fact]
        public void DayRangeIsInclusiveAndZeroTurnsItOff()
        {
            int today = DateTime.Today.Day;
            int otherDay = today % 31 + 1;

            Assert.True(SQLAndAPIHandler.IsServiceWithinExcludedDayRange(ImportWith(settings => settings.ExcludeServiceFromDay = today)));
            Assert.False(SQLAndAPIHandler.IsServiceWithinExcludedDayRange(ImportWith(settings => settings.ExcludeServiceFromDay = otherDay)));
            Assert.False(SQLAndAPIHandler.IsServiceWithinExcludedDayRange(ImportWith(settings => { settings.ExcludeServiceFromDay = today; settings.ExcludeServiceToDay = 0; })));
        }

        [Fact]
        public void WeekendFlagStopsTheImportOnWeekendsOnly()
        {
            var logger = new ListLogger();

            new ImportSQLOrAPI().Execute(logger, ImportWith(settings => settings.ExcludeServiceOnWeekends = true));

            bool weekend = DateTime.Today.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
            Assert.Equal(weekend, logger.Lines.Count == 0);
        }

        [Fact]
        public void PeriodsAreNewestFirstAcrossTheYearEnd()
        {
            var periods = SQLAndAPIHandler.GetList(ImportWith(settings => { settings.SendCurrentPeriod = true; settings.NumberOfPeriodsRetroactively = 12; }));

            DateTime today = DateTime.Today;
            Assert.Equal(13, periods.Count);
            Assert.Equal($"{today.Year}{today.Month:00}", periods[0]);
            Assert.Equal($"{today.Year - 1}{today.Month:00}", periods[12]);
            Assert.Equal($"{today.Year}01", periods[today.Month - 1]);
            Assert.Equal($"{today.Year - 1}12", periods[today.Month]);
        }

        [Fact]
        public void SettingsAreClampedAndDaysStayPaired()
        {
            var settings = new ImportSettings.Settings { NumberOfPeriodsRetroactively = 0, UpdateFrequency = 5 };
            Assert.Equal((1, 10), (settings.NumberOfPeriodsRetroactively, settings.UpdateFrequency));
            settings.NumberOfPeriodsRetroactively = 20;
            settings.UpdateFrequency = 2000;
            Assert.Equal((12, 1440), (settings.NumberOfPeriodsRetroactively, settings.UpdateFrequency));
            Assert.Equal(1, new ImportSettings.FileSettings { UpdateFrequency = 0 }.UpdateFrequency);

            settings.ExcludeServiceFromDay = 20;
            Assert.Equal((20, 20), (settings.ExcludeServiceFromDay, settings.ExcludeServiceToDay));
            settings.ExcludeServiceToDay = 40;
            Assert.Equal((20, 31), (settings.ExcludeServiceFromDay, settings.ExcludeServiceToDay));
            settings.ExcludeServiceToDay = 5;
            Assert.Equal((5, 5), (settings.ExcludeServiceFromDay, settings.ExcludeServiceToDay));
            settings.ExcludeServiceFromDay = 0;
            Assert.Equal((0, 0), (settings.ExcludeServiceFromDay, settings.ExcludeServiceToDay));
        }

        [Fact]
        public void ColumnsBecomeInvariantTextWhateverTheCulture()
        {
            var table = new DataTable();
            table.Columns.Add("amount", typeof(decimal));
            table.Columns.Add("booked", typeof(DateTime));
            table.Columns.Add("account", typeof(int));
            table.Rows.Add(1234.5m, new DateTime(2024, 3, 31, 13, 45, 0), DBNull.Value);
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                DataTable fixedTable = DataUtility.FixDataTableColumnFormat(table);

                Assert.All(fixedTable.Columns.Cast<DataColumn>(), column => Assert.Equal(typeof(string), column.DataType));
                Assert.Equal(new object[] { "1234.5", "2024-03-31T13:45:00", DBNull.Value }, fixedTable.Rows[0].ItemArray);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
