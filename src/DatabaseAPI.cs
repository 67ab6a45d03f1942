/*
 * Writes rows to a MySQL database through MySqlConnector. Each insert opens its own connection
 * from the Database.config string, with Database_initial_catalog as the database, sets the session
 * mode, runs one parameterised INSERT and disposes the connection. Add_row lets failures reach the
 * caller. Add_row_with_result catches them and reports them in a one-row DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MySqlConnector;

namespace Server
{
    /// <summary>
    /// Database.config beside the assembly holds the connection string. sql_mode='MSSQL' reads
    /// bracketed names.
    /// </summary>
    public class DatabaseAPI
    {
        public string Database_initial_catalog;

        /// <summary>
        /// Read once, when the class is first used; a missing file makes that first use throw a
        /// TypeInitializationException.
        /// </summary>
        static readonly string settings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database.config")).Trim();

        MySqlConnection Connect()
        {
            // The builder parses the file's string, and its Database is replaced by
            // Database_initial_catalog, which must be set before the call.
            MySqlConnectionStringBuilder connection_string = new MySqlConnectionStringBuilder(settings);
            connection_string.Database = Database_initial_catalog;
            MySqlConnection connection = new MySqlConnection(connection_string.ConnectionString);
            connection.Open();
            // Runs on every new connection because sql_mode belongs to the session.
            new MySqlCommand("SET SESSION sql_mode = 'MSSQL'", connection).ExecuteNonQuery();
            return connection;
        }
        long Insert(string table, string[] columns, string[] values)
        {
            using (MySqlConnection connection = Connect())
            {
                // Values line up with columns by index and are bound as @p0, @p1 and so on.
                // Example: columns {a, b} for table T give INSERT INTO T (a, b) VALUES (@p0, @p1).
                MySqlCommand command = new MySqlCommand("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select((column, i) => "@p" + i)) + ")", connection);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
                // The auto-increment id this insert created, read from the same command.
                return command.LastInsertedId;
            }
        }
        public void Add_row(string table, string[] columns, string[] values, bool return_new_id)
        {
            // Any error from connecting or inserting reaches the caller, and the new id is
            // discarded.
            Insert(table, columns, values);
        }
        /// <summary>
        /// ErrorCount, ErrorMessages (an insert failure) and each output, with return_new_id the
        /// new row's id.
        /// </summary>
        public DataTable Add_row_with_result(string table, string[] columns, string[] values, bool return_new_id, Dictionary<string, string> outputs)
        {
            DataTable result = new DataTable();
            result.Columns.Add("ErrorCount", typeof(int));
            result.Columns.Add("ErrorMessages", typeof(string));
            foreach (var output in outputs)
                result.Columns.Add(output.Key, output.Value == "int" ? typeof(int) : typeof(string));
            // The single row starts with no error, and every output column is DBNull.
            DataRow row = result.Rows.Add(0, "");
            try
            {
                long new_id = Insert(table, columns, values);
                // The same new id goes into every output column, converted to that column's type;
                // a failed conversion lands in the catch as an error.
                if (return_new_id)
                    foreach (var output in outputs)
                        row[output.Key] = new_id;
            }
            catch (Exception e)
            {
                // Only one error is recorded, so ErrorCount is 0 or 1.
                row["ErrorCount"] = 1;
                row["ErrorMessages"] = e.Message;
            }
            return result;
        }
    }
}
