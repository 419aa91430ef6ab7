/*
 * Wraps one SQL Server connection and exposes table creation, reads, inserts, deletes, indexes,
 * bulk import from a spreadsheet file and some fixed queries over tables T3 and T4. Every public
 * database method first calls SqlSeverState, which raises SQLConnectEvent with the current open
 * flag and returns "Database Close" early unless the shared conn is open, so SqlSeverConnection
 * must succeed before anything else works. Results travel back as status strings, and failures are
 * caught and turned into an "Error:" string carrying the whole exception text. Row data comes back
 * through out parameters, often as strings joined with "-&-".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Linq;

namespace HM_SQLSever
{
    /// <summary>
    /// Holds its state in the public conn and bcp fields, so one instance serves one connection at
    /// a time and callers share whatever those fields currently hold.
    /// </summary>
    public class SQLSeverOperation
    {
        /// <summary>
        /// Set by SqlSeverTranBatchImport's using block, so after an import it refers to a disposed
        /// bulk-copy object.
        /// </summary>
        public SqlBulkCopy bcp;

        /// <summary>
        /// Raised from SqlSeverState, so it fires on every public database call, with true when the
        /// connection reports Open and false for any other state.
        /// </summary>
        public event Action <bool> SQLConnectEvent;

        /// <summary>
        /// Replaced by each SqlSeverConnection call and stays null until the first one, which makes
        /// SqlSeverState return an empty string.
        /// </summary>
        public SqlConnection conn = null;
        /// <summary>
        /// 连接SqlSever
        /// </summary>
        /// <param name="DataSource"></param>
        /// <param name="SQLName"></param>
        /// <param name="SQLUser"></param>
        /// <param name="SQLPassword"></param>
        /// <returns></returns>
        public string SqlSeverConnection(string DataSource,string SQLName,string SQLUser,string SQLPassword) 
        {
            // The checks run in order and compare against the empty string only, so a null
            // argument passes here and is handed to the builder.
            if (SQLName == "") { return "Error:Database is Null"; }
            if (SQLUser == "") { return "Error:UserID is Null"; }
            if (SQLPassword == "") { return "Error:Password is Null"; }

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = DataSource;
            sb.UserID = SQLUser;
            sb.Password = SQLPassword;
            sb.InitialCatalog = SQLName;
            // Allows one second to open, so an unreachable server fails fast and comes back as an
            // "Error:" string, not a long block.
            sb.ConnectTimeout = 1;

            // An open connection is closed before the field is overwritten; a connection in any
            // other state is simply dropped by the assignment.
            if (SqlSeverState() == "Open") { conn.Close(); }
            conn = new SqlConnection(sb.ToString());

            try
            {
                conn.Open();
                return "Database connection successful";
            }
            catch (Exception ex)
            {
                // The message embeds the full exception text, stack trace included; callers
                // recognise failure by the "Error:" prefix.
                return string.Format("Error:{0}", ex);
            }
        }

        /// <summary>
        /// 关闭SqlSever数据库
        /// </summary>
        /// <returns></returns>
        public string SqlSeverClose() 
        {
            // Reports success even when there was no connection or it was already closed.
            if (SqlSeverState() == "Open") { conn.Close(); }
            return "Closed database successfully";
        }

        /// <summary>
        /// 连接状态
        /// </summary>
        /// <returns></returns>
        public string SqlSeverState() 
        {
            // A null connection returns before the event is raised, so listeners hear nothing
            // until a connection object exists.
            if (conn == null) { return ""; }
            if (conn.State.ToString() =="Open")
            {
                SQLConnectEvent?.Invoke(true);
            }
            else
            {
                SQLConnectEvent?.Invoke(false);
            }
            // Returns the ConnectionState name, such as "Open" or "Closed", which the other
            // methods compare to the literal "Open".
            return conn.State.ToString();
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="Name"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public string SqlSeverTableExist(string Datasheet,string [] Name,string [] Type,string Key)
        {
            // Creates the table only when OBJECT_ID finds no user table of that name. Name and
            // Type are paired by index, so Type needs at least as many entries as Name.
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "IF OBJECT_ID(@tableName,'u') IS NULL SELECT 0 ELSE SELECT 1";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // The table name is sent as a parameter for the existence check; the CREATE
                // statement below has to splice the name into the text instead.
                cmd.Parameters.AddWithValue("@tableName", Datasheet ?? "");
                object result = cmd.ExecuteScalar();
                if (result.ToString() != "1")
                {
                    // Example: Datasheet "T", Name {"Id","Name"}, Type {"int","nvarchar(50)"}, Key
                    // "Id" gives "CREATE TABLE T(Id int primary key,Name nvarchar(50))".
                    str = "CREATE TABLE " + Datasheet + "(";
                    for (int i = 0; i < Name.Length; i++)
                    {
                        // With an empty Key no column is marked; otherwise only the column whose
                        // name equals Key exactly gets "primary key".
                        if (Key != "") { if (Name[i] == Key) { str += (Name[i] + " "+Type[i] + " primary key,"); } else str += (Name[i] + " " + Type[i] + ","); } else str += (Name[i] + " " + Type[i] + ",");
                    }
                    // Cuts the trailing comma added by the loop. This expects at least one column,
                    // because with none it would remove the opening parenthesis.
                    str = str.Substring(0, str.Length-1) + ")";
                    // Clears the @tableName parameter left from the existence query, since the
                    // same command object is reused for the CREATE.
                    cmd.Parameters.Clear();
                    cmd.CommandText = str;
                    cmd.ExecuteNonQuery();
                    return "Create table";
                }
                else return "Table Presence";
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }

        /// <summary>
        /// Lists table names from information_schema.TABLES that match the fixed LIKE prefix in the
        /// query. retNameList is assigned before the state check, so callers always get a list,
        /// empty when the connection is closed.
        /// </summary>
        public string SqlSeverTableName(out List<string> retNameList)
        {
            SqlDataReader sqlDataReader = null;
            retNameList = new List<string>();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "SELECT TABLE_NAME as tableName  from information_schema.TABLES where table_name like '绑定数据%'";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                sqlDataReader = cmd.ExecuteReader();
                if(sqlDataReader.HasRows)
                {
                    while(sqlDataReader.Read())
                    {
                        // GetString(0) reads the single tableName column of each row.
                        string tableName = sqlDataReader.GetString(0);

                        retNameList.Add(tableName);
                    }
                }
                // The reader is closed on both the success and error paths, because an open reader
                // on this connection would block the next command on it.
                sqlDataReader.Close();
            }
            catch (Exception ex)
            {
                if (sqlDataReader!=null)
                sqlDataReader.Close();
                return string.Format("Error:{0}", ex);
            }
            return "Read Complete";
        }


        /// <summary>
        /// 读取SqlSever数据表
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <returns></returns>
        public string AcquireSqlSever(string Datasheet, out DataTable dtb) 
        {
            // dtb is set before any early return, so on a closed connection or an error the caller
            // receives an empty table, not null.
            dtb = new DataTable();
            DataSet dataSet = new DataSet();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "SELECT * FROM " + Datasheet + " ";
                SqlDataAdapter da = new SqlDataAdapter(str, conn);
                da.Fill(dataSet);
                // Fill puts the single SELECT result into the first table of the DataSet, which
                // becomes the out value.
                dtb = dataSet.Tables[0];
                da.Dispose();
                return "Read Complete";
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }

        /// <summary>
        /// 返回 Sqlsever数量
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <returns></returns>
        public string SqlSeverDataCount(string Datasheet,out int Count) 
        {
            // Count stays 0 whenever the method returns early or fails, so a 0 cannot be told
            // apart from an empty table without checking the returned string.
            Count = 0;
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "SELECT COUNT(*) FROM " + Datasheet +" ";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // ExecuteScalar returns the COUNT(*) value, which Convert.ToInt32 turns into an
                // int.
                Count = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
            return "Read Complete";
        }

        /// <summary>
        /// 查询Sqlsever数据
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public string SqlSeverFindTop(string Datasheet,int Count,string [] Name,out List<object> list)
        {
            // Reads the first Count rows and keeps only the columns named in Name, in that order.
            // The status string is "Data Return" when no row came back and "Data duplication" when
            // at least one did.
            list = new List<object>();
            if (SqlSeverState()!="Open") { return "Database Close"; }
            SqlDataReader sqlDataReader = null;
            try
            {
                // Example: Count 5 and Datasheet "T" give "SELECT TOP 5* FROM T", which the server
                // reads as TOP 5 followed by *.
                string str = string.Format("SELECT TOP {0}* FROM {1}", Count,Datasheet);
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    string temp = "";
                    for(int i=0 ;i< Name.Length;i++)
                    {
                        // Columns are looked up by name, so a name missing from the result throws,
                        // and the method returns an "Error:" string.
                        temp += (sqlDataReader[Name[i]].ToString()+"-&-");
                    }
                    // Removes the last "-&-" separator; row values "1" and "x" become "1-&-x". An
                    // empty Name array makes the length negative and is caught as an error.
                    temp = temp.Substring(0, temp.Length-3);
                    list.Add(temp);
                }
                sqlDataReader.Close();
                if (list.Count==0)
                {
                    return "Data Return";
                }
                else
                {
                    return "Data duplication";
                }
            }
            catch (Exception ex)
            {
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                return string.Format("Error:{0}", ex);
            }
            
        }

        /// <summary>
        /// 使用CREATE  SqlSever在表上部创建一个索引
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        public string SqlSeverCreateindex(string Datasheet,string [] Name) 
        {
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                // Joins the column names with commas to build the index key list; an empty Name
                // array makes the Substring call throw, which is returned as an error.
                string data = "";
                for (int i = 0; i < Name.Length; i++)
                {
                    data += (Name[i]+",");
                }
                data = data.Substring(0, (data.Length-1));
                // The index name is fixed, so a second call on the same table conflicts with the
                // first index and comes back as an "Error:" string.
                string str = "CREATE INDEX index_name ON " + Datasheet + "(" +data + ")";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // ExecuteScalar runs the DDL statement; no result value is read.
                cmd.ExecuteScalar();
                return "Create Index";
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }
        /// <summary>
        /// 重载 使用CREATE  SqlSever在表上部创建一个索引
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        public string SqlSeverCreateindex(string Datasheet, string Name)
        {
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {

                // Single-column form of the index creation above. It uses the same fixed index
                // name, so the two overloads also conflict with each other on one table.
                string str = "CREATE INDEX index_name ON " + Datasheet + "(" + Name + ")";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                cmd.ExecuteScalar();
                return "Create Index";
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }

        /// <summary>
        /// 向数据库插入一行数据
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string SqlSeverAddData(string Datasheet,string [] Name,string [] Data)
        {
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                // Builds matching column and placeholder lists. Example: Name {"a","b"} gives
                // "INSERT INTO T(a,b)VALUES(@p0,@p1)".
                string name = "";
                string data = "";
                for (int i = 0; i < Name.Length; i++)
                {
                    name +=(Name[i]+",");
                    data +=("@p"+i+",");
                }
                name = name.Substring(0, (name.Length - 1));
                data = data.Substring(0, (data.Length - 1));
                string str = "INSERT INTO "+Datasheet+"("+name+")VALUES("+data+")";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                for (int i = 0; i < Name.Length; i++)
                {
                    // Values go in as parameters, and each null becomes an empty string. Data must
                    // have at least as many entries as Name, or the index fails and an error
                    // string is returned.
                    cmd.Parameters.AddWithValue("@p" + i, Data[i] ?? "");
                }
                var result =cmd.ExecuteNonQuery();
                // Returns the affected-row count as text, usually "1" for a single inserted row.
                return string.Format("{0}", result);
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }

        /// <summary>
        /// Substring search on one column, with the same output format as SqlSeverQuery. "Data
        /// duplication" means at least one row matched and "Data Not duplication" means none did.
        /// </summary>
        public string SqlSeverLikeQuery (string Datasheet,string Name ,string data , string[] retName, out List<object> list)
        {
            list = new List<object>();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            SqlDataReader sqlDataReader = null;
            try
            {
                string str = "SELECT * FROM " + Datasheet + " where " + Name + " LIKE @data";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // Wraps the value in % wildcards, so "ab" matches any value containing ab. A null
                // value concatenates to "%%", which matches every non-null value.
                cmd.Parameters.AddWithValue("@data", "%" + data + "%");
                sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    string temp = "";
                    foreach(var item in retName)
                    {
                        // Each matching row is turned into the retName columns joined by "-&-"; an
                        // empty retName makes the later Substring throw, which is caught.
                        temp += sqlDataReader[item].ToString() + "-&-";
                    }
                    temp = temp.Substring(0, temp.Length - 3);
                    list.Add(temp);
                }
                sqlDataReader.Close();
                if (list.Count == 0)
                {
                    return "Data Not duplication";
                }
                else
                {
                    return "Data duplication";
                }
            }
            catch (Exception ex)
            {
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                return string.Format("Error:{0}", ex);
            }
            
        }
        /// <summary>
        /// 查询数据库数据是否重复
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string SqlSeverQuery (string Datasheet,string Name ,string data ,string [] retName, out List<object> list)
        {
            // Exact-match lookup used as a duplicate check: the status tells whether any row has
            // Name equal to data, and list carries those rows' retName columns joined by "-&-".
            list = new List<object>();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            SqlDataReader sqlDataReader = null;
            try
            {
                string str = "SELECT * FROM " + Datasheet + " where " + Name +" = @data";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // A null value is sent as an empty string, so it matches empty values, not NULL
                // columns.
                cmd.Parameters.AddWithValue("@data", data ?? "");
                sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    string temp = "";
                    foreach(var item in retName)
                    {
                        temp += sqlDataReader[item].ToString()+"-&-";
                    }
                    temp = temp.Substring(0, temp.Length - 3);
                    list.Add(temp);
                }
                sqlDataReader.Close();
                if (list.Count == 0)
                {
                    return "Data Not duplication";
                }
                else
                {
                    return "Data duplication";
                }
            }
            catch (Exception ex)
            {
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                return string.Format("Error:{0}", ex);
            }
        }

        /// <summary>
        /// 数据库删除一张表
        /// </summary>
        /// <param name="Table"></param>
        /// <returns></returns>
        public string SqlSeverDrow(string Table)
        {
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                // Returns the ExecuteNonQuery result as text. For a DROP statement this is not a
                // count of rows, so callers should rely on the absence of the "Error:" prefix.
                string str = "DROP TABLE "+Table;
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                var result = cmd.ExecuteNonQuery();
                return string.Format("{0}", result);
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }
        /// <summary>
        /// 批量导入数据库
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public string SqlSeverTranBatchImport(string Filename,string TableName)
        {
            // Reads Sheet1 of the file, or the CSV, through ExcelToDataTable and bulk-copies the
            // rows into TableName on the open connection. A missing file or unreadable sheet
            // throws inside the try and comes back as an error.
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try 
            {
                var dataSource = ExcelToDataTable(Filename, "");
                // The using block disposes the bulk copy when the write ends, even on failure; bcp
                // keeps pointing at the disposed instance afterwards.
                using (bcp = new SqlBulkCopy(conn))
                {
                    bcp.SqlRowsCopied += new SqlRowsCopiedEventHandler(Bcp_SqlRowsCopied);
                    bcp.BatchSize = 50;//每批传输的行数
                    bcp.NotifyAfter = 50;//每50行激发一次SqlRowsCopied事件
                    bcp.DestinationTableName = TableName;
                    // No column mappings are added, so SqlBulkCopy matches source columns to
                    // destination columns by position.
                    bcp.WriteToServer(dataSource);
                }
                return "Table import complete";
            }
            catch(Exception ex) { return string.Format("Error:{0}", ex); }

        }
        /// <summary>
        /// 判断一张表中是否有重复项
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<string> IsDistinct(DataTable dt)
        {
            // Groups rows by the text of the "cod" column, so the table must have that column or
            // an exception is thrown. Example: cod values A, B, A give groups A with 2 and B with
            // 1.
            var dtNamesCount = dt.AsEnumerable().GroupBy(g => new { cod = g["cod"].ToString() })
                               .Select(S => new { cod = S.Key.cod, Count = S.Count() }).ToList(); //获取重复集合

            // Only groups with more than one row are kept, so the example above yields just "A".
            var duplicates = (from s in dtNamesCount where s.Count > 1 select s).ToList();

            List<string > list = new List<string>();
            foreach(var item in duplicates)
            {
                list.Add(item.cod);
            }

            return list;
        }

        /// <summary>
        /// Loads the sheet named sheetName, or "Sheet1" when none is given, from an Excel file
        /// through OLE DB, or loads a CSV file. Rows whose first cell is blank are then dropped.
        /// </summary>
        public static DataTable ExcelToDataTable(string pathName, string sheetName)
        {
            bool isCsv = false;
            DataTable dataTable = new DataTable();

            string connStr = string.Empty;
            if (string.IsNullOrEmpty(sheetName)) {
                sheetName = "Sheet1";
            }

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(pathName);
            // A missing file throws at once, before any provider is tried.
            if (!(fileInfo.Exists))
            {
                throw new Exception("文件不存在");
            }
            string exName = fileInfo.Extension;
            // The match is case-sensitive, so only an upper-case ".CSV" takes the text-file path.
            // Any other extension, lower-case ".csv" included, uses the Jet Excel string in
            // default.
            switch (exName)
            {
                case ".xls":
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathName +
                        ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1;'";//Excel 8.0 针对Excel2000及以上版本 HDR=YES HDR行作为列名
                    break;
                case ".xlsx":
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathName +
                        ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1;'";//Excel 8.0 针对Excel2000及以上版本 HDR=YES HDR行作为列名                                                                          
                    break;
                case ".CSV":
                    // For text files the data source is the folder, and the file itself is named
                    // as the table in the SELECT below.
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileInfo.DirectoryName +
                        ";Extended Properties='Text;FMT=Delimited;HDR=YES'";
                    isCsv = true;
                    break;
                default:
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathName +
                        ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1;'";//Excel 8.0 针对Excel2000及以上版本 HDR=YES HDR行作为列名                      
                    break;
            }

            OleDbConnection conn = new OleDbConnection(connStr);
            // Excel sheets are addressed as "[Sheet1$]", with the $ marking a worksheet; HDR=Yes
            // turns the first row into column names.
            if (!isCsv)
            {
                using (OleDbDataAdapter odda = new OleDbDataAdapter(string.Format("select * from [{0}$]", sheetName), conn))
                {
                    // Hooks an empty handler, so row changes during Fill have no effect.
                    dataTable.RowChanged += new DataRowChangeEventHandler(RowChanged); //监听每行数据识别
                    odda.Fill(dataTable);
                }
            }
            else
            {
                //csv 
                OleDbDataAdapter sda = new OleDbDataAdapter("select * from " + pathName, connStr);
                sda.Fill(dataTable);
            }

            //同步将excel中为空的行删除
            List<DataRow> list = new List<DataRow>();
            // Rows are only collected here and removed in a second pass, because removing rows
            // from Rows while enumerating it would throw.
            foreach (DataRow dr in dataTable.Rows)
            {
                // Tests only the first column: a row counts as empty when that cell is null or
                // whitespace, even if later cells hold data.
                if (dr.ItemArray[0] == null || string.IsNullOrWhiteSpace(dr.ItemArray[0].ToString()))
                {
                    list.Add(dr);
                }
            }

            if (list.Count > 0)
            {
                foreach (DataRow dr in list)
                {
                    dataTable.Rows.Remove(dr);
                }
            }

            return dataTable;
        }


        protected static void RowChanged(object sender, DataRowChangeEventArgs e)
        {
        }

        private void Bcp_SqlRowsCopied(object sender,SqlRowsCopiedEventArgs e)
        {
        }

        /// <summary>
        /// 数据库查询数据精确查询包含连接自定义键名
        /// </summary>
        /// <param name="Datasheet"></param>
        /// <param name="Name"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string SqlSeverTableQuery (string Datasheet,string Name ,string data , out List<string> strings)
        {
            // Runs the same fixed T3/T4 query as the parameterless overload; Datasheet, Name and
            // data are not used in the query. Success is signalled by a single space as the return
            // string.
            strings = new List<string>();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                // INTERSECT returns the distinct Id values present in both T3 and T4.
                string str = "select Id from T3 intersect select Id from T4";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                SqlDataReader sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    strings.Add(sqlDataReader["Id"].ToString());
                }
                // This reader is closed only on the success path.
                sqlDataReader.Close();
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
            return " ";
        }

        /// <summary>
        /// 数据库查询数据精确查询包含连接固定键名
        /// </summary>
        /// <param name="strings"></param>
        /// <returns></returns>
        public string SqlSeverTableQuery(out List<string> strings)
        {
            // Fills strings with the Id values shared by T3 and T4 and returns " " on success, so
            // callers detect failure by the "Error:" prefix.
            strings = new List<string>();
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "select Id from T3 intersect select Id from T4";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                SqlDataReader sqlDataReader = cmd.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    strings.Add(sqlDataReader["Id"].ToString());
                }
                sqlDataReader.Close();
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
            return " ";
        }

        //T4 to T3
        public string SqlSeverTableINSERT()
        {
            // Copies the Id and Name columns of every T4 row into T3 and returns "True" when at
            // least one row was inserted, "False" otherwise.
            if (SqlSeverState() != "Open") { return "Database Close"; }

            try
            {
                string str = "INSERT INTO T3(Id,Name) (SELECT Id,Name FROM T4)";
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                SqlDataReader sqlDataReader = cmd.ExecuteReader();
                sqlDataReader.Close();
                // RecordsAffected is read after Close, when the reader has processed the whole
                // statement and the insert count is final.
                bool bState = sqlDataReader.RecordsAffected > 0;
                return string.Format("{0}", bState);
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }

        }


        /// <summary>
        /// 直接清空某张表数据
        /// </summary>
        /// <returns></returns>
        public string SqlSeverClearTable(string Name)
        {
            // Deletes every row of the named table and reports "True" if any row was removed, so
            // an already empty table gives "False".
            if (SqlSeverState() != "Open") { return "Database Close"; }
            SqlDataReader sqlDataReader = null;
            try
            {
                string str = "DELETE FROM " + Name;
                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                sqlDataReader = cmd.ExecuteReader();
                sqlDataReader.Close();
                // As with the insert above, the count is taken after the reader is closed.
                bool bState = sqlDataReader.RecordsAffected > 0;
                return string.Format("{0}", bState);
            }
            catch (Exception ex) 
            {
                if (sqlDataReader!=null)
                sqlDataReader.Close();
                return string.Format("Error:{0}", ex); 
            }
        }


        /// <summary>
        /// 删除某一行数据
        /// </summary>
        /// <returns></returns>
        public string SqlSeverDelete(string Datasheet,string Name,string data)
        {
            // Removes every row whose Name column equals data, not just one; "True" means at least
            // one row went, "False" none.
            if (SqlSeverState() != "Open") { return "Database Close"; }
            try
            {
                string str = "DELETE FROM " + Datasheet + " WHERE " + Name + "=@data;";

                SqlCommand cmd = this.conn.CreateCommand();
                cmd.CommandText = str;
                // The value is sent as a parameter and null becomes an empty string, so a null
                // argument does not match NULL columns.
                cmd.Parameters.AddWithValue("@data", data ?? "");
                var result = cmd.ExecuteNonQuery();
                if (result > 0) return "True";
                return "False";
            }
            catch (Exception ex) { return string.Format("Error:{0}", ex); }
        }
    }
}
