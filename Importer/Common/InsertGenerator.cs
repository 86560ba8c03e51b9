/*
 * Builds a parameterized ODBC INSERT for a DataTable. Every column becomes a double-quoted column
 * name with a positional ? placeholder, and each placeholder is bound to that column's value from
 * the first row only.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;

namespace DorneRen.Common
{
    public static class InsertGenerator
    {
        public static OdbcCommand GenerateInsert(DataTable dt, OdbcConnection conn)
        {
            var columnNames = new List<string>();
            var columnValues = new List<string>();
            var sbInsert = new StringBuilder();
            sbInsert.Append("INSERT INTO ").Append(dt.TableName).Append(" (");
            foreach (DataColumn column in dt.Columns)
            {
                columnNames.Add("\"" + column.ColumnName + "\"");
                columnValues.Add("?");
            }

            sbInsert.Append(string.Join(", ", columnNames)).Append(") VALUES (");
            sbInsert.Append(string.Join(", ", columnValues)).Append(")");
            var insert = new OdbcCommand(sbInsert.ToString(), conn);

            foreach (DataColumn column in dt.Columns)
            {
                // ODBC binds ? markers by position, not by name, so this loop must keep the same
                // column order as the name list. An empty table throws here because Rows[0] does
                // not exist.
                insert.Parameters.AddWithValue("@" + column.ColumnName, dt.Rows[0][column.ColumnName]);
            }

            return insert;
        }
    }
}
