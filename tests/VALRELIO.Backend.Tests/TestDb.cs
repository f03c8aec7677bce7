using System;
using Npgsql;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// The tests write and remove their own rows straight through Npgsql, on the "default" data source.
    /// </summary>
    static class TestDb
    {
        /// <summary>
        /// Runs the whole batch as one command and returns the first column of the first row, or
        /// null when that value is DBNull.
        /// </summary>
        public static object Sql(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(DataSourceConfig.Get("default").ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }
    }
}
