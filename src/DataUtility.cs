using System.Data;
using System.Globalization;

namespace DorbeLio
{
    internal class DataUtility
    {
        /// <summary>
        /// Returns a table with the same column names whose values are all culture-invariant text
        /// (numbers with '.', DateTime as "s"), so the API gets the same text on any machine; DBNull
        /// stays.
        /// </summary>
        public static DataTable FixDataTableColumnFormat(DataTable table)
        {
            var result = new DataTable(table.TableName);

            foreach (DataColumn column in table.Columns)
            {
                result.Columns.Add(column.ColumnName, typeof(string));
            }

            foreach (DataRow row in table.Rows)
            {
                result.Rows.Add(row.ItemArray.Select(value => value switch
                {
                    DBNull => value,
                    DateTime date => date.ToString("s", CultureInfo.InvariantCulture),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture),
                }).ToArray());
            }

            return result;
        }
    }
}
