using Microsoft.Extensions.Logging;

namespace DorbeLio.Tests
{
    /// <summary>
    /// The PostgreSQL database and the API stand-in that test.sh starts.
    /// </summary>
    internal static class TestSupport
    {
        public const string Database = "Host=localhost;Username=postgres;Password=postgres;Database=postgres";
        public const string Api = "http://127.0.0.1:5080";

        public static ImportSettings.Import NewImport(string type, string script, string clientSecret = "s3cret") => new()
        {
            Name = "Balances",
            Type = type,
            Script = script,
            LastRun = DateTime.Now.AddDays(-1),
            APISettings = { ApiUrl = Api + "/api/v1/p2/balance/update", TokenUrl = Api + "/oauth/token", ClientId = "demo", ClientSecret = clientSecret },
        };

        public static List<string> Responses(ListLogger logger) =>
            logger.Lines.Where(line => line.StartsWith("Data sent to Elravik API with response: ")).ToList();
    }

    internal class ListLogger : ILogger<Worker>
    {
        public List<string> Lines { get; } = [];

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            => Lines.Add(formatter(state, exception));
    }
}
