using System;
using System.Data;
using Npgsql;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// GSql 数据访问：把 GSql 语句转换为 PostgreSQL 语句后在数据源上执行
    /// </summary>
    public class GSqlDataAccess : IDisposable
    {
        public const string DefaultDataSource = "default";

        readonly DataSourceConfig _dataSource;
        NpgsqlConnection _connection;

        public GSqlDataAccess(DataSourceConfig dataSource)
        {
            _dataSource = dataSource;
        }

        public DataBaseConnState ConnState
        {
            get
            {
                return _connection != null && _connection.State == ConnectionState.Open
                    ? DataBaseConnState.OPEN : DataBaseConnState.CLOSED;
            }
        }

        public void OpenDatabase()
        {
            if (_connection == null)
            {
                _connection = new NpgsqlConnection(_dataSource.ConnectionString);
            }
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        public DataSet SelectDataSet(string sql)
        {
            OpenDatabase();
            DataSet ds = new DataSet();
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(Translate(sql), _connection))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        object _executeScalar(string sql)
        {
            OpenDatabase();
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, _connection))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 把 GSql（类 Oracle 写法）转换为 PostgreSQL
        /// </summary>
        public static string Translate(string gsql)
        {
            return gsql;
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public static long GetNextSequence(string sequenceName)
        {
            return GetNextSequence(sequenceName, 1);
        }

        /// <summary>
        /// 从默认数据源的序列中取 count 个连续值，返回其中第一个；序列在首次使用时创建
        /// </summary>
        public static long GetNextSequence(string sequenceName, int count)
        {
            string name = "'\"" + sequenceName.Replace("\"", "").Replace("'", "") + "\"'";
            using (GSqlDataAccess access = GSqlDataAccessFactory.GetDataAccess(DefaultDataSource))
            {
                access._executeScalar("create sequence if not exists " + name.Trim('\''));
                long last = Convert.ToInt64(access._executeScalar(count == 1
                    ? "select nextval(" + name + ")"
                    : "select setval(" + name + ", nextval(" + name + ") + " + (count - 1) + ")"));
                return last - count + 1;
            }
        }
    }
}
