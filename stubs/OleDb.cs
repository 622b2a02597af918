// Stand-in for System.Data.OleDb and the Microsoft Jet engine, which Mono does not have.
// It holds only the members that ConnDbForAcccess calls and hands the work on to SQLite
// through Mono.Data.Sqlite: the database file is the connection string's Data Source.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// 数据库连接：打开连接字符串中 Data Source 所指的 SQLite 文件
    /// </summary>
    public class OleDbConnection
    {
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Provider is never read: System.Data.OleDb loads the provider named there, while this
            // stub always opens SQLite.
            string dataSource = builder["Data Source"].ToString().Replace('\\', '/');
            Sqlite = new SqliteConnection("Data Source=" + dataSource);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Sqlite.BeginTransaction());
        }
    }

    /// <summary>
    /// 事务
    /// </summary>
    public class OleDbTransaction
    {
        internal SqliteTransaction Sqlite;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            Sqlite = transaction;
        }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }
    }

    /// <summary>
    /// SQL命令：Jet 的 select top N 改写为 SQLite 的 limit N
    /// </summary>
    public class OleDbCommand
    {
        private SqliteCommand sqlite;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            sqlite = new SqliteCommand(ToSqlite(cmdText), connection.Sqlite);
        }

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
            : this(cmdText, connection)
        {
            sqlite.Transaction = transaction.Sqlite;
        }

        public int ExecuteNonQuery()
        {
            return sqlite.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(sqlite.ExecuteReader());
        }

        /// <summary>
        /// select top N ... 改写为 select ... limit N
        /// </summary>
        internal static string ToSqlite(string cmdText)
        {
            Match top = Regex.Match(cmdText, @"^\s*select\s+top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Only a leading top N is rewritten; System.Data.OleDb passes command text to the
            // provider unchanged.
            return top.Success ? "select " + top.Groups[2].Value + " limit " + top.Groups[1].Value : cmdText;
        }
    }

    /// <summary>
    /// 只读数据集
    /// </summary>
    public class OleDbDataReader
    {
        private SqliteDataReader sqlite;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            sqlite = reader;
        }

        public object this[int index]
        {
            get { return sqlite[index]; }
        }

        public bool Read()
        {
            return sqlite.Read();
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    /// <summary>
    /// 数据适配器
    /// </summary>
    public class OleDbDataAdapter
    {
        private SqliteDataAdapter sqlite;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            sqlite = new SqliteDataAdapter(OleDbCommand.ToSqlite(selectCommandText), selectConnection.Sqlite);
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return sqlite.Fill(dataSet, srcTable);
        }
    }
}
