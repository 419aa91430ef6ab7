/*
 * Runs SQLSeverOperation against a TdsServer started in-process on a free port with a fresh data
 * folder. The constructor connects and Dispose closes, and since xUnit builds a new test-class
 * instance per test, every test gets its own server and open connection. Operations report their
 * outcome as status strings, compared literally here, and hand data back through out parameters.
 * Rows come back as strings whose column values are joined by -&-. The tests create their own
 * tables with the fixed columns Id, Name and cod.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HM_SQLSever;
using SqlServer;
using Xunit;

namespace HM.Tests
{
    // SQLSeverOperation against the SQL Server stand-in, started here on a free port.
    public class SQLSeverOperationTests : IDisposable
    {
        private const string User = "station";
        private const string Password = "Line#2024";
        private readonly TdsServer server;
        private readonly string dataSource;
        private readonly SQLSeverOperation sql = new SQLSeverOperation();

        public SQLSeverOperationTests()
        {
            // Port 0 lets the server pick a free port, read back through Port; the data source
            // uses SQL Server's host,port form.
            server = new TdsServer(0, User, Password, TempFolder.Create());
            dataSource = "127.0.0.1," + server.Port;
            // Every test relies on this open connection; a failed connect fails the constructor
            // and thus the test.
            Assert.Equal("Database connection successful", sql.SqlSeverConnection(dataSource, "Station", User, Password));
        }

        public void Dispose()
        {
            // Closes the client connection before stopping the server it talks to.
            sql.SqlSeverClose();
            server.Stop();
        }

        private void CreateTable(string name, string key)
        {
            // Creates the table with the three fixed columns, making key its primary key; the
            // tests pass an empty key for tables that must accept repeated Ids. The answer Create
            // table means the table was new.
            Assert.Equal("Create table", sql.SqlSeverTableExist(name, new[] { "Id", "Name", "cod" }, new[] { "int", "nvarchar(50)", "nvarchar(20)" }, key));
        }

        private void AddRow(string table, string id, string name, string cod)
        {
            // A successful insert answers with the affected row count as text, 1.
            Assert.Equal("1", sql.SqlSeverAddData(table, new[] { "Id", "Name", "cod" }, new[] { id, name, cod }));
        }

        [Fact]
        public void Connection_IsRefusedWithoutDatabaseUserOrPasswordAndForAWrongPassword()
        {
            List<bool> states = new List<bool>();
            // The handler is added after the constructor connected, so the single true recorded
            // comes from the SqlSeverState call.
            sql.SQLConnectEvent += states.Add;
            Assert.Equal("Open", sql.SqlSeverState());
            Assert.Equal(new[] { true }, states);

            SQLSeverOperation other = new SQLSeverOperation();
            // A never-connected instance reports an empty state, and each empty argument gets its
            // own error message.
            Assert.Equal("", other.SqlSeverState());
            Assert.Equal("Error:Database is Null", other.SqlSeverConnection(dataSource, "", User, Password));
            Assert.Equal("Error:UserID is Null", other.SqlSeverConnection(dataSource, "Station", "", Password));
            Assert.Equal("Error:Password is Null", other.SqlSeverConnection(dataSource, "Station", User, ""));
            // A wrong password gives the SqlException text prefixed with Error: and leaves the
            // instance Closed.
            string refused = other.SqlSeverConnection(dataSource, "Station", User, "wrong");
            Assert.StartsWith("Error:System.Data.SqlClient.SqlException", refused);
            Assert.Contains("Login failed for user 'station'.", refused);
            Assert.Equal("Closed", other.SqlSeverState());

            // Once closed, counting and inserting answer Database Close.
            Assert.Equal("Closed database successfully", sql.SqlSeverClose());
            Assert.Equal("Closed", sql.SqlSeverState());
            Assert.Equal("Database Close", sql.SqlSeverDataCount("T1", out int count));
            Assert.Equal("Database Close", sql.SqlSeverAddData("T1", new[] { "Id" }, new[] { "1" }));
        }

        [Fact]
        public void Table_IsCreatedFilledQueriedAndEmptied()
        {
            CreateTable("绑定数据01", "Id");
            // Asking again for an existing table answers Table Presence.
            Assert.Equal("Table Presence", sql.SqlSeverTableExist("绑定数据01", new[] { "Id" }, new[] { "int" }, "Id"));
            CreateTable("Other", "");
            AddRow("绑定数据01", "1", "Alpha", "C1");
            AddRow("绑定数据01", "2", "Beta", "C2");
            AddRow("绑定数据01", "3", "Gamma", "C1");
            // A second row with Id 1 breaks the primary key on Id, so the insert answers with an
            // Error: string.
            Assert.StartsWith("Error:", sql.SqlSeverAddData("绑定数据01", new[] { "Id", "Name" }, new[] { "1", "Again" }));

            Assert.Equal("Read Complete", sql.SqlSeverDataCount("绑定数据01", out int count));
            Assert.Equal(3, count);
            // The status is Data duplication when rows were found and Data Return when the table,
            // here the empty Other, has none; FindTop with 2 yields the first two rows' chosen
            // columns.
            Assert.Equal("Data duplication", sql.SqlSeverFindTop("绑定数据01", 2, new[] { "Id", "Name" }, out List<object> rows));
            Assert.Equal(new object[] { "1-&-Alpha", "2-&-Beta" }, rows);
            Assert.Equal("Data Return", sql.SqlSeverFindTop("Other", 2, new[] { "Id" }, out rows));
            // SqlSeverQuery matches a column for equality, cod = C1 giving rows 1 and 3, and
            // answers Data Not duplication for no match; SqlSeverLikeQuery matches the text amm
            // inside Gamma only.
            Assert.Equal("Data duplication", sql.SqlSeverQuery("绑定数据01", "cod", "C1", new[] { "Id", "Name" }, out rows));
            Assert.Equal(new object[] { "1-&-Alpha", "3-&-Gamma" }, rows);
            Assert.Equal("Data Not duplication", sql.SqlSeverQuery("绑定数据01", "cod", "C9", new[] { "Id" }, out rows));
            Assert.Equal("Data duplication", sql.SqlSeverLikeQuery("绑定数据01", "Name", "amm", new[] { "Id", "cod" }, out rows));
            Assert.Equal(new object[] { "3-&-C1" }, rows);
            Assert.Equal("Data Not duplication", sql.SqlSeverLikeQuery("绑定数据01", "Name", "zz", new[] { "Id" }, out rows));

            Assert.Equal("Read Complete", sql.AcquireSqlSever("绑定数据01", out DataTable table));
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("Beta", table.Rows[1]["Name"]);
            // C1, found in rows 1 and 3, is the only value that repeats in the table, and the only
            // one returned.
            Assert.Equal(new List<string> { "C1" }, sql.IsDistinct(table));
            // Other exists too but is not in the expected list of names.
            Assert.Equal("Read Complete", sql.SqlSeverTableName(out List<string> names));
            Assert.Equal(new List<string> { "绑定数据01" }, names);

            // An index on Name succeeds, a further index on the same table answers Error:, and the
            // overload with several columns creates one on Other over Name and cod.
            Assert.Equal("Create Index", sql.SqlSeverCreateindex("绑定数据01", "Name"));
            Assert.StartsWith("Error:", sql.SqlSeverCreateindex("绑定数据01", "cod"));
            Assert.Equal("Create Index", sql.SqlSeverCreateindex("Other", new[] { "Name", "cod" }));

            // Delete answers True when a row went and False when nothing matched; after clearing,
            // the count is 0, dropping answers -1, and counting the dropped table fails.
            Assert.Equal("True", sql.SqlSeverDelete("绑定数据01", "Id", "2"));
            Assert.Equal("False", sql.SqlSeverDelete("绑定数据01", "Id", "2"));
            Assert.Equal("True", sql.SqlSeverClearTable("绑定数据01"));
            sql.SqlSeverDataCount("绑定数据01", out count);
            Assert.Equal(0, count);
            Assert.Equal("-1", sql.SqlSeverDrow("绑定数据01"));
            Assert.StartsWith("Error:", sql.SqlSeverDataCount("绑定数据01", out count));
        }

        [Fact]
        public void T3AndT4_AreIntersectedAndT4IsCopiedIntoT3()
        {
            CreateTable("T3", "");
            CreateTable("T4", "");
            AddRow("T3", "1", "a", "x");
            AddRow("T3", "2", "b", "x");
            AddRow("T4", "2", "b", "y");
            AddRow("T4", "3", "c", "y");

            // Without arguments the query returns the Ids shared by T3 and T4, here 2, with a
            // single space as status; the overload with table, column and value returns the Ids of
            // matching T3 rows.
            Assert.Equal(" ", sql.SqlSeverTableQuery(out List<string> ids));
            Assert.Equal(new List<string> { "2" }, ids);
            Assert.Equal(" ", sql.SqlSeverTableQuery("T3", "Id", "2", out ids));
            Assert.Equal(new List<string> { "2" }, ids);

            // Copying T4 into T3 gives 2 + 2 = 4 rows, the repeated Id 2 being allowed since T3
            // has no key; the copied row 3 reads back with name c and an empty cod.
            Assert.Equal("True", sql.SqlSeverTableINSERT());
            Assert.Equal("Read Complete", sql.SqlSeverDataCount("T3", out int count));
            Assert.Equal(4, count);
            sql.SqlSeverQuery("T3", "Id", "3", new[] { "Name", "cod" }, out List<object> rows);
            Assert.Equal(new object[] { "c-&-" }, rows);
        }

        [Fact]
        public void TranBatchImport_OfAMissingFile_AnswersWithTheFileError()
        {
            // The file does not exist, and the answer carries the exception text prefixed with
            // Error:.
            string answer = sql.SqlSeverTranBatchImport(Path.Combine(TempFolder.Create(), "missing.xls"), "T3");

            Assert.StartsWith("Error:System.Exception: 文件不存在", answer);
        }
    }
}
