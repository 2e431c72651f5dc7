using System;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using SqlServerStandIn;

namespace SQLServerDAL.Tests
{
    /// <summary>
    /// A real DataLib over the SQL Server stand-in, and a short way to build the tables that jobs read.
    /// </summary>
    public class StandInDb
    {
        public readonly StandInConnection Connection = new StandInConnection();
        public readonly DataLib DataLib;

        public StandInDb()
        {
            DataLib = new DataLib(Connection, "VMGoldApp");
        }

        /// <summary>A table of the comma-separated columns, filled row by row from the cells; a column takes the type of its first value.</summary>
        public static DataTable Table(string columns, params object[] cells)
        {
            string[] names = columns.Split(',');
            DataTable table = new DataTable();
            for (int column = 0; column < names.Length; column++)
            {
                Type type = typeof(string);
                // Stepping by the column count visits only this column's cells; a column with no
                // rows, or only null and DBNull, stays string.
                for (int cell = column; cell < cells.Length; cell += names.Length)
                {
                    if (cells[cell] != null && cells[cell] != DBNull.Value) { type = cells[cell].GetType(); break; }
                }
                table.Columns.Add(names[column].Trim(), type);
            }
            // Cells must fill whole rows; a partial last row indexes past the array.
            for (int start = 0; start < cells.Length; start += names.Length)
            {
                DataRow row = table.NewRow();
                for (int column = 0; column < names.Length; column++)
                    row[column] = cells[start + column] ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>The tables in one DataSet, each under its name.</summary>
        public static DataSet Set(params (string name, DataTable table)[] tables)
        {
            DataSet set = new DataSet();
            foreach (var (name, table) in tables)
            {
                // This renames the caller's own table, and a table already in another DataSet
                // cannot be added.
                table.TableName = name;
                set.Tables.Add(table);
            }
            return set;
        }

        /// <summary>DBParameters from name, value pairs.</summary>
        public static DBParameters Params(params object[] nameValues)
        {
            DBParameters parameters = new DBParameters();
            // An odd count indexes past the array, and every even-position item must be a string.
            for (int i = 0; i < nameValues.Length; i += 2)
                parameters.Add((string)nameValues[i], nameValues[i + 1]);
            return parameters;
        }

        public string[] CallNames()
        {
            // Names come in call order, and a commit appears as "COMMIT".
            return Connection.Calls.ConvertAll(call => call.Name).ToArray();
        }
    }
}
