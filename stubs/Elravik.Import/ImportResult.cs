// Stand-in for the Elravik import engine: the result of one run, its rows or the error that ended it.
using System.Data;

namespace Elravik.Import
{
    public class ImportResult
    {
        public enum Exception { None, General, Method }

        public Exception ExceptionType { get; set; }

        public DataTable Result { get; set; } = new();

        public GeneralException GeneralException { get; set; } = new();

        public MethodException MethodException { get; set; } = new();
    }

    public class GeneralException
    {
        public string ExceptionMessage { get; set; } = string.Empty;

        /// <summary>The SQL or the file that was running.</summary>
        public string Info { get; set; } = string.Empty;
    }

    public class MethodException
    {
        public string ExceptionMessage { get; set; } = string.Empty;

        public string MethodType { get; set; } = string.Empty;

        /// <summary>Zero-based line of the file.</summary>
        public int ErrorRow { get; set; }

        public int Column { get; set; }

        public string Content { get; set; } = string.Empty;
    }
}
