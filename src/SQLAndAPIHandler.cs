/*
 * Schedule and period helpers for ImportSQLOrAPI, all based on the machine's local clock.
 */
using System;
using System.Collections.Generic;

namespace DorbeLio
{
    internal class SQLAndAPIHandler
    {
        public static bool IsServiceWithinExcludedTimeSpan(ImportSettings.Import importSetting)
        {
            // Equal hours, including the Hour0 defaults, mean there is no hour window.
            if (importSetting.Settings.ExcludeServiceFrom == importSetting.Settings.ExcludeServiceTo)
            {
                return false;
            }

            TimeSpan now = DateTime.Now.TimeOfDay;

            var from = TimeSpan.FromHours((int)importSetting.Settings.ExcludeServiceFrom);
            var to = TimeSpan.FromHours((int)importSetting.Settings.ExcludeServiceTo);

            if (from == to)
            {
                return false;
            }
            else if (from < to)
            {
                // A same-day window with an exclusive end, e.g. 8 to 17 blocks from 08:00 up to
                // but not including 17:00.
                return now >= from && now < to;
            }
            else
            {
                // A window across midnight, e.g. 22 to 6 blocks from 22:00 until 06:00.
                return now >= from || now < to;
            }
        }

        /// <summary>
        /// Builds yyyyMM strings with a zero-padded month: the current month first when enabled,
        /// then one per earlier month. For example, a run in January of year Y with two periods
        /// back and no current period gives Y-1 followed by 12, then Y-1 followed by 11, because
        /// AddMonths rolls the year back.
        /// </summary>
        public static List<string> GetList(ImportSettings.Import importSetting)
        {
            var  list = new List<string>();

            DateTime today = DateTime.Today;
            // Starting from the first of the month keeps AddMonths from ever clamping the day.
            var   currentPeriodDate = new DateTime(today.Year, today.Month, 1);
                        
            if (importSetting.Settings.SendCurrentPeriod == true)
            {
                list.Add(currentPeriodDate.Year.ToString() + currentPeriodDate.Month.ToString().PadLeft(2, '0'));
            }

            if (importSetting.Settings.NumberOfPeriodsRetroactively > 0)
            {
                var periodDate = currentPeriodDate;

                var numberOfPeriodsRetroactively = importSetting.Settings.NumberOfPeriodsRetroactively;

                for (int i = 0; i < numberOfPeriodsRetroactively; i++)
                {
                    periodDate = periodDate.AddMonths(-1);
                    list.Add(periodDate.Year.ToString() + periodDate.Month.ToString().PadLeft(2, '0'));
                }
            }

            return list;
        }

        public static bool IsWeekendDay()
        {
            DayOfWeek today = DateTime.Today.DayOfWeek;
            return today == DayOfWeek.Saturday || today == DayOfWeek.Sunday;
        }

        public static bool IsServiceWithinExcludedDayRange(ImportSettings.Import importSetting)
        {
            int fromDay = importSetting.Settings.ExcludeServiceFromDay;
            int toDay = importSetting.Settings.ExcludeServiceToDay;

            // If either is 0, no day-based exclusion is active
            if (fromDay == 0 || toDay == 0)
            {
                return false;
            }

            int today = DateTime.Today.Day;

            if (fromDay <= toDay)
            {
                // Both ends are inclusive, e.g. 1 to 5 blocks days 1 through 5.
                return today >= fromDay && today <= toDay;
            }
            else // Crosses end of month
            {
                // A wrapping range, e.g. 28 to 3 blocks the 28th through month end and days 1 to
                // 3.
                return today >= fromDay || today <= toDay;
            }
        }
    }
}
