/*
 * Wraps one OleDb connection to an Access/Jet database and runs SQL text through it: a
 * transactional non-query, a DataSet fill, a row counter and a single-value lookup. Each method
 * opens the shared connection, runs its command and closes it again, so calls on one instance must
 * happen one at a time. Errors while executing in ExeSQL, and any error in the two counting
 * helpers, come back as false, 0 or an empty string rather than being thrown.
 */
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace SSQAnalytics
{
    /// <summary>
    /// Access数据库操作类
    /// </summary>
    public class ConnDbForAcccess
    {
        /// <summary>
        /// Kept so ConnectionString can report what the connection was built from.
        /// </summary>
        private string connectionString; //连接数据库的字符串  
        /// <summary>
        /// Reused by every method, each of which opens it on entry, so a second call while one is
        /// still running on the same instance makes Open throw because the connection is already
        /// open.
        /// </summary>
        protected OleDbConnection Connection; //用来连接数据库  

        public ConnDbForAcccess()
        {
            // Resolves the database file relative to the executable's folder, under
            // data\ssqHisData.db, using the Jet 4.0 OLE DB provider.
            connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Application.StartupPath + @"\data\ssqHisData.db";
            Connection = new OleDbConnection(connectionString); //new一个新连接  
        }

        /// <summary>
        /// Passes the given string unchanged to OleDbConnection, letting callers choose another
        /// database or provider.
        /// </summary>
        public ConnDbForAcccess(string newConnectionString) //给连接数据库的字符串赋值  
        {
            connectionString = newConnectionString;
            Connection = new OleDbConnection(connectionString); //new一个新连接  
        }

        public string ConnectionString { get { return this.connectionString; } }

        /// <summary>  
        /// 执行SQL语句(更新，删除操作)  
        /// </summary>  
        /// <param name="strSQL"></param>  
        /// <returns></returns>  
        public bool ExeSQL(string strSQL)
        {
            bool result = false;
            // Open and BeginTransaction sit outside the try, so a failure there reaches the caller
            // instead of returning false.
            Connection.Open();
            OleDbTransaction myTrans = Connection.BeginTransaction(); // 启用事务
            OleDbCommand myCmd = new OleDbCommand(strSQL, Connection, myTrans);
            try
            {
                myCmd.ExecuteNonQuery();        // 执行掺入的sql语句
                myTrans.Commit();               // 提交事务
                // Reached only when both the statement and the commit succeed; an error in either
                // goes to the catch and rolls back.
                result = true;
            }
            catch
            {
                myTrans.Rollback();
                result = false;
            }
            finally
            {
                // Runs on both paths so the shared connection is closed for the next call.
                Connection.Close();
            }
            return result;
        }

        /// <summary>  
        /// 返回一个只读数据集  
        /// </summary>  
        /// <param name="strSQL"></param>  
        /// <returns></returns>  
        private OleDbDataReader ReturnDataReader(string strSQL)
        {
            Connection.Open();
            OleDbCommand MyOleDbCommand = new OleDbCommand(strSQL, Connection);
            OleDbDataReader MyOleDbDataReader = MyOleDbCommand.ExecuteReader();
            Connection.Close();
            return MyOleDbDataReader;
        }

        /// <summary>  
        /// 返回一个可更新数据集  
        /// </summary>  
        /// <param name="strSQL"></param>  
        /// <param name="strTbName"></param>  
        /// <returns></returns>  
        public DataSet ReturnDataSet(string strSQL, string strTbName)
        {
            Connection.Open();
            DataSet MyDataSet = new DataSet();
            OleDbDataAdapter MyOleDbDataAdapter = new OleDbDataAdapter(strSQL, Connection);
            // Names the filled DataTable strTbName, so callers read it back as Tables[strTbName].
            MyOleDbDataAdapter.Fill(MyDataSet, strTbName);
            Connection.Close();
            return MyDataSet;
        }

        /// <summary>  
        /// 返回SQL语句查询结果条目数  
        /// </summary>  
        /// <param name="strSQL">SQL语句</param>  
        /// <returns>int</returns>  
        public int ReturnSqlResultCount(string strSQL)
        {
            int count = 0;
            try
            {
                Connection.Open();
                OleDbCommand MyOleDbCommand = new OleDbCommand(strSQL, Connection);
                OleDbDataReader MyOleDbDataReader = MyOleDbCommand.ExecuteReader();
                // Counts rows by reading each one, so a query returning 3 rows gives 3; any error,
                // including in Open, also gives 0, the same as an empty result.
                while (MyOleDbDataReader.Read())
                {
                    count++;
                }
                MyOleDbDataReader.Close();
            }
            catch
            {
                count = 0;
            }
            finally
            {
                Connection.Close();
            }
            return count;
        }


        /// <summary>  
        /// 返回SQL语句查询结果条目数  
        /// </summary>  
        /// <param name="strSQL">SQL语句</param>  
        /// <returns>string</returns>  
        public string GetRecordCount(string strSQL)
        {
            string _returnValue = string.Empty;
            try
            {
                Connection.Open();
                OleDbCommand MyOleDbCommand = new OleDbCommand(strSQL, Connection);
                OleDbDataReader MyOleDbDataReader = MyOleDbCommand.ExecuteReader();
                // Only the first column of the first row is used: a query such as SELECT COUNT(*)
                // over 42 rows yields "42"; no rows or an error yields an empty string.
                if (MyOleDbDataReader.Read())
                {
                    _returnValue = MyOleDbDataReader[0].ToString();
                }
                MyOleDbDataReader.Close();
            }
            catch
            {
                _returnValue = "";
            }
            finally
            {
                Connection.Close();
            }
            return _returnValue;
        }
    }
}
