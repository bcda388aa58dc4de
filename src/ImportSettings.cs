/*
 * Describes each import as a settings object that is stored as JSON and edited in a property grid,
 * where the Category, DisplayName, Description, ReadOnly and Browsable attributes control how each
 * value is shown. An Import holds the name, source type and script, plus three nested groups:
 * schedule and script options, file options, and API credentials. Several setters clamp their
 * input, so out-of-range values loaded from JSON or typed by a user are pulled into range rather
 * than rejected. The two exclusion-day setters adjust each other, and the API secret is kept in a
 * plain form and an encrypted form that update together.
 */
using Elravik.Import;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace DorbeLio
{
    public class ImportSettings
    {
        /// <summary>
        /// Name, Type and Script are required members, so an object initializer or JSON
        /// deserialization must supply all three.
        /// </summary>
        public class Import
        {
            public required string Name { get; set; }

            public required string Type { get; set; }

            public required string Script { get; set; }

            /// <summary>
            /// Derived from Type on every read by exact, case-sensitive match. The database sources
            /// map to SQL, the other listed formats to File, the API type to API, and anything
            /// else, including a different casing, to Unknown.
            /// </summary>
            public ImportType ImportType
            {
                get
                {
                    return Type switch
                    {
                        "MSSQL" => ImportType.SQL,
                        "ODBC" => ImportType.SQL,
                        "OLEDB" => ImportType.SQL,
                        "NPG" => ImportType.SQL,
                        "Excel" => ImportType.File,
                        "ExcelEDR" => ImportType.File,
                        "Delimited" => ImportType.File,
                        "SDF" => ImportType.File,
                        "XML" => ImportType.File,
                        "XML2" => ImportType.File,
                        "XML3" => ImportType.File,
                        "XML4" => ImportType.File,
                        "VHFAPI" => ImportType.API,
                        _ => ImportType.Unknown,
                    };
                }
            }

            /// <summary>
            /// The nested groups are created with their defaults, so a group missing from the JSON
            /// keeps those defaults.
            /// </summary>
            public Settings Settings { get; set; } = new();

            public FileSettings FileSettings { get; set; } = new();
            
            /// <summary>
            /// Defaults to the local time at construction, which also applies when loaded JSON
            /// lacks this value.
            /// </summary>
            public DateTime LastRun { get; set; } = DateTime.Now;

            public APISettings APISettings { get; set; } = new();
        }

        public class Settings
        {
            /// <summary>
            /// Backing fields start at values the setters would accept: one period back, 60
            /// minutes, and no day exclusion.
            /// </summary>
            private int _numberOfPeriodsRetroactively = 1;
            private int _updateFrequency = 60;
            private int _excludeServiceFromDay = 0;
            private int _excludeServiceToDay = 0;

            [Category("Import Settings")]
            [DisplayName("Number of periods retroactively")]
            [Description("Number of periods to import retroactively, 1 = one period back, 2 = two periods back. Maximum value is 12 and minimum 1.")]
            public int NumberOfPeriodsRetroactively
            {
                get => _numberOfPeriodsRetroactively;
                // Clamped to 1 through 12, e.g. 0 becomes 1 and 20 becomes 12; GetList counts back
                // this many months.
                set => _numberOfPeriodsRetroactively = value > 12 ? 12 : value < 1 ? 1 : value;
            }

            [Category("Import Settings")]
            [DisplayName("Send current period")]
            [Description("If true, the current period will be included in the import. If false, only past periods will be imported.")]
            public bool SendCurrentPeriod { get; set; } = false;

            [DisplayName("Update frequency in minutes")]
            [Description("Update frequency in minutes, e.g. 60 = 60 minutes, minimum value is 10, maximum value is 1440.")]
            public int UpdateFrequency
            {
                get => _updateFrequency;
                // Clamped to 10 through 1440 minutes, e.g. 5 becomes 10 and 2000 becomes 1440.
                set
                {
                    if (value < 10)
                        _updateFrequency = 10;
                    else if (value > 1440)
                        _updateFrequency = 1440;
                    else
                        _updateFrequency = value;
                }
            }

            /// <summary>
            /// When From equals To, as with both Hour0 defaults, IsServiceWithinExcludedTimeSpan
            /// treats the hour window as off; a From later than To spans midnight.
            /// </summary>
            [DisplayName("Exclude service from")]
            [Description("Start of excluded time. The import will not run during this period.")]
            public HourOption ExcludeServiceFrom { get; set; } = HourOption.Hour0;

            [DisplayName("Exclude service to")]
            [Description("End of excluded time. The import will resume after this time.")]
            public HourOption ExcludeServiceTo { get; set; } = HourOption.Hour0;

            [Category("Import Settings")]
            [DisplayName("Exclude service from day")]
            [Description("First day in the month (0 = no exclusion, 1-31) when the service should NOT run.")]
            [TypeConverter(typeof(DayOfMonthOrNoneConverter))] // Use the custom converter
            public int ExcludeServiceFromDay
            {
                get => _excludeServiceFromDay;
                // Zero turns the day exclusion off by clearing both days. Other values are clamped
                // to 0 through 31, and ToDay is raised to at least FromDay, e.g. ToDay 5 then
                // FromDay 10 gives 10 to 10. A negative value stores 0 here but leaves ToDay
                // unchanged, which IsServiceWithinExcludedDayRange still reads as no exclusion.
                set
                {
                    if (value == 0)
                    {
                        _excludeServiceFromDay = 0;
                        _excludeServiceToDay = 0; // Set ToDay to 0 when From is 0
                    }
                    else
                    {
                        _excludeServiceFromDay = value < 0 ? 0 : value > 31 ? 31 : value; // Keep within bounds if not 0
                        // Ensure ToDay >= FromDay if ToDay is currently 0 or less than From
                        if (_excludeServiceToDay < _excludeServiceFromDay)
                        {
                            _excludeServiceToDay = _excludeServiceFromDay;
                        }
                    }
                }
            }

            [Category("Import Settings")]
            [DisplayName("Exclude service to day")]
            [Description("Last day in the month (0 = no exclusion, 1-31) when the service should NOT run.")]
            [TypeConverter(typeof(DayOfMonthOrNoneConverter))] // Use the custom converter
            public int ExcludeServiceToDay
            {
                get => _excludeServiceToDay;
                // Mirrors the FromDay setter: zero clears both, other values are clamped to 0
                // through 31, and a nonzero FromDay above the new ToDay is lowered to it, e.g.
                // FromDay 20 then ToDay 15 gives 15 to 15. A negative value clamps to 0 and so
                // also clears FromDay. Together the two setters keep FromDay no greater than ToDay
                // whenever both are nonzero; JSON listing FromDay 10 then ToDay 5 loads as 5 to 5.
                set
                {
                    if (value == 0)
                    {
                        _excludeServiceFromDay = 0; // Set FromDay to 0 when To is 0
                        _excludeServiceToDay = 0;
                    }
                    else
                    {
                        _excludeServiceToDay = value < 0 ? 0 : value > 31 ? 31 : value; // Keep within bounds if not 0
                        // Ensure FromDay <= ToDay if FromDay is not 0 and is greater than To
                        if (_excludeServiceFromDay != 0 && _excludeServiceFromDay > _excludeServiceToDay)
                        {
                            _excludeServiceFromDay = _excludeServiceToDay;
                        }
                    }
                }
            }

            [Category("Import Settings")]
            [DisplayName("Exclude service on weekends")]
            [Description("If true, the service will NOT run on Saturdays and Sundays.")]
            public bool ExcludeServiceOnWeekends { get; set; } = false;

            [Category("Import Settings")]
            [DisplayName("Enable")]
            [Description("If true, the file import is enabled and will run according to the schedule.")]
            public bool Enable { get; set; } = true;

            [DisplayName("Period parameter name")]
            [Description("Name of the period parameter you add in import script.")]
            [ReadOnly(true)]
            public string PeriodParameterName { get; set; } = "@Period";

            [DisplayName("Entity parameter name")]
            [Description("Name of the Entitiy parameter you add in import script.")]
            [ReadOnly(true)]
            public string EntitiesParameterName { get; set; } = "@Entity";

            [DisplayName("List of entities IDs to import")]
            [Description("Add your entities IDs here?")]
            public BindingList<string> Entities { get; set; } = [];
        }

        public class FileSettings
        {
            private int _updateFrequency = 1;

            [Category("Import Settings")]
            [DisplayName("Enable")]
            [Description("If true, the file import is enabled and will run according to the schedule.")]
            public bool Enable { get; set; } = true;

            [Category("Import Settings")]
            [DisplayName("Update frequency")]
            [Description("Update frequency in minutes before the import starts again. Minimum value is 1, maximum value is 1440.")]
            public int UpdateFrequency
            {
                get => _updateFrequency;
                // Clamped to 1 through 1440 minutes, e.g. 0 becomes 1 and 2000 becomes 1440.
                set
                {
                    if (value < 1)
                        _updateFrequency = 1;
                    else if (value > 1440)
                        _updateFrequency = 1440;
                    else
                        _updateFrequency = value;
                }
            }

            [DisplayName("Import path")]
            [Description("Path to the import directory, e.g. C:\\Import\\ or /home/user/import/")]
            public string ImportPath { get; set; } = string.Empty;

            [DisplayName("Archive import path")]
            [Description("Path to the archive directory where imported files are moved, e.g. C:\\Archive\\ or /home/user/archive/")]
            public string ArchiveImportPath { get; set; } = string.Empty;

            [DisplayName("File filter")]
            [Description("Pattern to select files for import, e.g. \"*.csv\" for CSV files, \"*.xlsx\" for Excel files. Default is \"*.*\" (all files).")]
            public string FileFilter { get; set; } = "*.*";
        }

        public class APISettings
        {
            /// <summary>
            /// The plain and encrypted secrets are held side by side; each setter recomputes the
            /// other from its own value.
            /// </summary>
            private string _clientSecretInput = string.Empty;
            private string _encryptedSecret = string.Empty;

            [Category("Elravik API Settings")]
            [DisplayName("Client Secret")]
            [Description("Client secret in Elravik web app")]
            [PasswordPropertyText(true)]
            [JsonIgnore]
            public string ClientSecret
            {
                // Setting the plain secret encrypts it at once, and null or empty clears both
                // fields without calling Encrypt. JsonIgnore keeps the plain text out of the JSON,
                // and PasswordPropertyText masks it in the grid.
                get => _clientSecretInput;
                set
                {
                    _clientSecretInput = value;
                    _encryptedSecret = string.IsNullOrEmpty(value)
                        ? string.Empty
                        : SecretEncryptionHandler.Encrypt(value);
                }
            }

            [Browsable(false)]
            public string EncryptedClientSecret
            {
                // This is the form that gets saved. Loading it from JSON decrypts it back into the
                // plain field so the grid can show the masked value; Browsable(false) hides this
                // form from the grid.
                get => _encryptedSecret;
                set
                {
                    _encryptedSecret = value;
                    _clientSecretInput = string.IsNullOrEmpty(value)
                        ? string.Empty
                        : SecretEncryptionHandler.Decrypt(value);
                }
            }

            [Category("Elravik API Settings")]
            [DisplayName("API URL")]
            [Description("The base URL of the Elravik API endpoint.")]
            public string ApiUrl { get; set; } = "https://api.balanceservice.example/api/v1/p2/balance/update";

            [Category("Elravik API Settings")]
            [DisplayName("Token URL")]
            [Description("The URL used to obtain an access token for the Elravik API.")]
            public string TokenUrl { get; set; } = "https://api.balanceservice.example/oauth/token";

            [Category("Elravik API Settings")]
            [DisplayName("Client ID")]
            [Description("Client ID in Elravik web app")]
            public string ClientId { get; set; } = string.Empty;
        }

        // Custom TypeConverter for Int32 offering the days 0 to 31 as a fixed list
        private class DayOfMonthOrNoneConverter : Int32Converter
        {
            /// <summary>
            /// Returning true makes the grid offer a drop-down of the standard values.
            /// </summary>
            public override bool GetStandardValuesSupported(ITypeDescriptorContext? context) => true;

            /// <summary>
            /// Exclusive means only values from that list can be chosen; they cannot be typed
            /// freely.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context) => true;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
            {
                // Thirty-two entries: 0 for no exclusion, plus the days 1 through 31.
                int[] values = new int[32]; // Values from 0 to 31
                for (int i = 0; i <= 31; i++)
                {
                    values[i] = i;
                }
                return new StandardValuesCollection(values);
            }
        }

        /// <summary>
        /// Each member's numeric value equals its hour, which IsServiceWithinExcludedTimeSpan turns
        /// into a time of day by casting to int; each Description gives that hour in clock form.
        /// </summary>
        public enum HourOption
        {
            [Description("00:00")]
            Hour0 = 0,
            [Description("01:00")]
            Hour1 = 1,
            [Description("02:00")]
            Hour2 = 2,
            [Description("03:00")]
            Hour3 = 3,
            [Description("04:00")]
            Hour4 = 4,
            [Description("05:00")]
            Hour5 = 5,
            [Description("06:00")]
            Hour6 = 6,
            [Description("07:00")]
            Hour7 = 7,
            [Description("08:00")]
            Hour8 = 8,
            [Description("09:00")]
            Hour9 = 9,
            [Description("10:00")]
            Hour10 = 10,
            [Description("11:00")]
            Hour11 = 11,
            [Description("12:00")]
            Hour12 = 12,
            [Description("13:00")]
            Hour13 = 13,
            [Description("14:00")]
            Hour14 = 14,
            [Description("15:00")]
            Hour15 = 15,
            [Description("16:00")]
            Hour16 = 16,
            [Description("17:00")]
            Hour17 = 17,
            [Description("18:00")]
            Hour18 = 18,
            [Description("19:00")]
            Hour19 = 19,
            [Description("20:00")]
            Hour20 = 20,
            [Description("21:00")]
            Hour21 = 21,
            [Description("22:00")]
            Hour22 = 22,
            [Description("23:00")]
            Hour23 = 23
        }
        public enum ImportType
        {
            SQL, File, API, Unknown
        }
    }
}
