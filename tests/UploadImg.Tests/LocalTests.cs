using System.IO;
using UploadImg;
using UploadImg.Mode;
using Xunit;

namespace UploadImg.Tests
{
    public class LocalTests
    {
        [Fact]
        public void PrepareDB_CreatesDatabaseThatTheHelperQueries()
        {
            DBHandler.PrepareDB();
            Assert.True(File.Exists(Path.Combine(APPConst.UserTempPath, "UploadImg.db")));

            SqliteDBHelper.ExecuteCommand("CREATE TEMP TABLE IF NOT EXISTS t_probe (name TEXT)");
            Assert.Equal(1, SqliteDBHelper.ExecuteCommand("INSERT INTO t_probe VALUES ('a')"));
            Assert.True(SqliteDBHelper.GetScalar("SELECT COUNT(*) FROM t_probe") >= 1);
            Assert.Equal("a", SqliteDBHelper.GetDataSet("SELECT name FROM t_probe").Rows[0]["name"]);
            Assert.Null(SqliteDBHelper.GetDataSet("SELECT * FROM no_such_table"));
        }

        [Fact]
        public void ReadURLContent_NothingListening_GivesError()
        {
            Assert.Equal("error", HttpHandler.ReadURLContent("http://localhost:1/", 2000));
        }
    }
}
