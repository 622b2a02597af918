/*
 * Checks ConnDbForAcccess against a fresh temporary copy of the shipped data file. The copy is
 * made in the constructor, and xUnit builds a new instance for each test, so every test gets its
 * own copy. One test inserts a draw and reads it back through each query method; the other shows
 * that failing statements write nothing and yield false, 0 or an empty string.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace SSQAnalytics.Tests
{
    /// <summary>
    /// 数据库操作类的测试，每个测试使用随程序发布的数据文件的新副本
    /// </summary>
    public class ConnDbForAcccessTests
    {
        private readonly ConnDbForAcccess db;

        public ConnDbForAcccessTests()
        {
            // A GUID file name keeps the copies made for different tests from colliding.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ssqHisData.db"), path);
            db = new ConnDbForAcccess("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
        }

        [Fact]
        public void InsertIsSeenByEveryQueryMethod()
        {
            Assert.True(db.ExeSQL("insert into HisData(SSQ_Vol,SSQ_WinNum) values('2003002','04,09,19,20,21,26|12')"));

            // Taking the top row by descending ID returns the row just inserted.
            DataTable table = db.ReturnDataSet("select top 1 * from HisData order by ID Desc", "HisData").Tables["HisData"];
            Assert.Equal("2003002", table.Rows[0]["SSQ_Vol"].ToString());
            Assert.Equal("04,09,19,20,21,26|12", table.Rows[0]["SSQ_WinNum"].ToString());
            // The shipped file holds one row, so after the insert there are two.
            Assert.Equal(2, db.ReturnSqlResultCount("select * from HisData"));
            Assert.Equal("2", db.GetRecordCount("select count(*) from HisData"));
        }

        [Fact]
        public void BadStatementsWriteNothingAndReturnTheirDefaults()
        {
            Assert.False(db.ExeSQL("insert into HisData(ID,SSQ_Vol,SSQ_WinNum) values(1,'2003002','04,09,19,20,21,26|12')"));
            Assert.Equal("1", db.GetRecordCount("select count(*) from HisData"));
            Assert.Equal(0, db.ReturnSqlResultCount("select * from NoSuchTable"));
            Assert.Equal("", db.GetRecordCount("select count(*) from NoSuchTable"));
        }
    }
}
