/*
 * Wraps one lazily opened SqlConnection per instance and runs SQL text through it, returning a
 * DataSet, a DataTable, an id list, a row count or a scalar, and also reads, inserts and appends
 * blobs. ConnectionString is rebuilt from Params on every access. The Connection property reopens
 * the shared connection whenever it is missing or closed, so all command methods share it. ExDs,
 * ExNq and ExSc retry once, after CloseConnection, when SQL Server reports an unrecoverable broken
 * connection. Those three and ExScAsync each write one timed line to Log, when Log is set, whether
 * the call succeeds or fails.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Connectivity
{
    public class DbConn
    {
        // Instance Properties
        public Log Log;

        private string _tempDirectory;

        public DbConnParams Params;
        public Root Root { get; set; }

        private const string SQL_ERROR = "#*SQLERROR*#";
        /// <summary>
        /// Compared by exact string equality with the exception message, together with the error
        /// code, to decide whether a failed command is retried.
        /// </summary>
        private const string BROKEN_CONNECTION = "The connection is broken and recovery is not possible.  The connection is marked by the server as unrecoverable.  No attempt was made to restore the connection.";

        /// <summary>
        /// Values are seconds, as passed to CommandTimeout and ConnectTimeout. TIMEOUT_Short also
        /// sizes the pool: 5*20 = 100 connections.
        /// </summary>
        public const int TIMEOUT_Short = 5;
        public const int TIMEOUT_Normal = 30;
        public const int TIMEOUT_Long = 300;
        public const int TIMEOUT_ExtraLong = 600;

        public string TempDirectory
        {
            get => _tempDirectory;
            // The directory is created as soon as the path is assigned. CreateDirectory does
            // nothing if the directory already exists.
            set
            {
                _tempDirectory = value;

                System.IO.Directory.CreateDirectory(value);
            }
        }

        public User User { get; set; }
        public DbConnInfo.Category DataSourceCategory { get; set; }

        public DbConn(DbConnInfo.Category dataSourceCategory)
        {
            DataSourceCategory = dataSourceCategory;
        }

        private SqlConnection _connection = null;

        /// <summary>
        /// Returns null when no connection string can be built. Otherwise it returns the cached
        /// connection, replacing it with a newly opened one if it was never created or has been
        /// closed. Because a closed connection is replaced, callers can read this property freely
        /// after CloseConnection.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (ConnectionString == null)
                {
                    return null;
                }

                // Check if current connection is valid..
                if ((_connection == null) || (_connection.State == ConnectionState.Closed))
                {
                    if (_connection != null)
                    {
                        // Not valid, clear up...
                        _connection.Dispose();
                        _connection = null;
                    }

                    // Create a new connection
                    _connection = new SqlConnection(ConnectionString);
                    _connection.Open();
                }
                // Waits in 50 ms steps while the state is Connecting. The loop gives up after 201
                // checks, which is about 10 s, and returns the connection in whatever state it has
                // reached.
                var loopBreaker = 0;
                while (_connection.State == ConnectionState.Connecting)
                {
                    Thread.Sleep(50);
                    loopBreaker++;
                    if (loopBreaker > 200)
                    {
                        break;
                    }
                }
                return _connection;
            }
        }

        /// <summary>
        /// Returns null when Params is null. With UseTrusted it builds an integrated-security
        /// string and ignores UserName and Password. Otherwise both credentials are required. Both
        /// branches set a pool of 1 to 100 connections, a 30 s connect timeout and MARS.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if (Params == null)
                {
                    return null;
                }

                if (Params.UseTrusted)
                {
                    var sb = new SqlConnectionStringBuilder
                    {
                        MaxPoolSize = TIMEOUT_Short*20,
                        ConnectTimeout = TIMEOUT_Normal,
                        MinPoolSize = 1,
                        MultipleActiveResultSets = true,
                        ApplicationName = Params.ApplicationName,
                        DataSource = Params.ServerName,
                        InitialCatalog = Params.DatabaseName,
                        IntegratedSecurity = true 
                    };
                    return sb.ToString();
                }

                // In the SQL-login branch, a missing user name or password yields null. Every
                // method that checks ConnectionString then returns null instead of running.
                if ((Params.UserName == null) || (Params.Password == null))
                {
                    return null;
                }

                var sbUNPW = new SqlConnectionStringBuilder
                {
                    MaxPoolSize = TIMEOUT_Short*20,
                    ConnectTimeout = TIMEOUT_Normal,
                    MinPoolSize = 1,
                    MultipleActiveResultSets = true,
                    ApplicationName = Params.ApplicationName,
                    DataSource = Params.ServerName,
                    InitialCatalog = Params.DatabaseName,
                    Password = Params.Password,
                    UserID = Params.UserName

                };
                return sbUNPW.ToString();
            }
        }

        /// <summary>
        /// Reads the state through Connection, so this call can open a connection as a side effect.
        /// </summary>
        public ConnectionState ConnectionStatus()
        {
            return Connection.State;
        }

        /// <summary>
        /// Runs a trivial scalar query, so it checks both the connection and the ability to
        /// execute. Any exception, including one thrown while opening, is reported as false.
        /// </summary>
        public async Task<bool> ConnectionTestAsync()

        {
            try
            {
                await ExScAsync("select GetDate();", TIMEOUT_Normal);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the pool for this connection string so that pooled broken connections are not
        /// handed out again. Setting the field to null makes the next Connection access open a new
        /// one.
        /// </summary>
        public void CloseConnection()
        {
            if ((_connection != null) && (_connection.State != ConnectionState.Closed))
            {
                _connection.Close();

                SqlConnection.ClearPool(_connection);
            }
            _connection = null;
        }

        /// <summary>
        /// Fills a DataSet with every result set the SQL produces. It returns null without touching
        /// the database when there is no connection string.
        /// </summary>
        public DataSet ExDs(string sql, int timeout = TIMEOUT_Normal, bool allowRetry = true)
        {
            if (ConnectionString == null)
            {
                return null;
            }
           
            // s1 gathers the start time, database name and any error text, and the finally block
            // writes it to the log.
            DateTime start = DateTime.Now;
            string s1 = start.ToShortTimeString();
            try
            {
                var DA = new SqlDataAdapter("", Connection);

                s1 = s1 + " - " + DA.SelectCommand.Connection.Database;

                DA.SelectCommand.CommandText = sql;
                DA.SelectCommand.CommandTimeout = timeout;

                var DS = new DataSet();
                DA.Fill(DS);

                return DS;
            }
            catch (SqlException ex)
            {
                // This condition only holds on the first attempt, because the recursive call
                // passes allowRetry false. A broken connection therefore causes at most two
                // executions, with a fresh connection for the second.
                if (allowRetry && (ex.ErrorCode == -2146232060) && (ex.Message == BROKEN_CONNECTION))
                {
                    s1 = s1 + Environment.NewLine + ex.Message + Environment.NewLine + "System will attempt to recover connection and retry...";

                    CloseConnection();

                    return ExDs(sql, timeout, false);
                }


                // When an inner exception exists, it is thrown in place of the outer exception, so
                // callers see the underlying cause.
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            finally
            {
                if (Log != null)
                {
                    TimeSpan duration = DateTime.Now.Subtract(start);
                    // Only the Seconds and Milliseconds parts of the duration are combined. For
                    // example, 2.35 s gives 1000*2 + 350 = 2350 ms.
                    var mSecs = 1000 * duration.Seconds + duration.Milliseconds;
                    s1 = $"[{Thread.CurrentThread.ManagedThreadId}]  ({mSecs} ms) {s1} - {sql}";

                    Log.Write(s1, true, true);
                }
            }
        }

        /// <summary>
        /// Returns the first result table, or null when there is no connection string or the SQL
        /// returned no result set. Any later result sets are discarded.
        /// </summary>
        public DataTable ExDt(string sql, int timeout = TIMEOUT_Normal)
        {
            var ds = ExDs(sql, timeout);
            if ((ds == null) || (ds.Tables.Count == 0))
            {
                return null;
            }

            return ds.Tables[0];
        }

        /// <summary>
        /// ExDt with the values passed as SQL parameters. Null when there is no connection string.
        /// </summary>
        public DataTable ExDt(string sql, SqlParameter[] parameters, int timeout = TIMEOUT_Normal)
        {
            if (ConnectionString == null)
            {
                return null;
            }

            // Unlike ExDs, this overload has no retry and no logging. The command is disposed when
            // the method returns.
            using var cmd = new SqlCommand(sql, Connection) { CommandTimeout = timeout };
            cmd.Parameters.AddRange(parameters);
            var dt = new DataTable();
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        /// <summary>
        /// Reads colName from every row of the first result table through
        /// Helpers.GetIntFromDataRow. It returns null under the same conditions as ExDt, and an
        /// empty list when there are no rows.
        /// </summary>
        public List<int> ExDt_ids(string sql, string colName, int timeout = TIMEOUT_Normal)
        {
            var ds = ExDs(sql, timeout);
            if ((ds == null) || (ds.Tables.Count == 0))
            {
                return null;
            }

            var dt = ds.Tables[0];

            var ids = new List<int>();
            foreach (DataRow r in dt.Rows)
            {
                int val = Helpers.GetIntFromDataRow(r, colName);

                // Values of zero or below are dropped, so they never appear in the returned list.
                if (val > 0)
                {
                    ids.Add(val);
                }
            }

            return ids;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. Retry, inner-exception and logging
        /// behaviour match ExDs, but there is no null check on ConnectionString before Connection
        /// is used.
        /// </summary>
        public int ExNq(string sql, int timeout = TIMEOUT_Normal, bool allowRetry = true)
        {

            DateTime start = DateTime.Now;
            string s1 = start.ToShortTimeString();
            try
            {
                var cmd = new SqlCommand("", Connection);

                s1 = s1 + " - " + cmd.Connection.Database;

                cmd.CommandText = sql;
                cmd.CommandTimeout = timeout;

                return cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                if (allowRetry && (ex.ErrorCode == -2146232060) && (ex.Message == BROKEN_CONNECTION))
                {
                    s1 = s1 + Environment.NewLine + ex.Message + Environment.NewLine + "System will attempt to recover connection and retry...";

                    CloseConnection();

                    return ExNq(sql, timeout, false);
                }

                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            finally
            {
                if (Log != null)
                {
                    TimeSpan duration = DateTime.Now.Subtract(start);
                    var mSecs = 1000 * duration.Seconds + duration.Milliseconds;
                    s1 = $"[{Thread.CurrentThread.ManagedThreadId}]  ({mSecs} ms) {s1} - {sql}";

                    Log.Write(s1, true, true);
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, as ExecuteScalar provides it. Retry and
        /// logging follow the same pattern as ExNq.
        /// </summary>
        public object ExSc(string sql, int timeout = TIMEOUT_Normal, bool allowRetry = true)
        {

            DateTime start = DateTime.Now;
            string s1 = start.ToShortTimeString();
            try
            {
                var cmd = new SqlCommand("", Connection);

                s1 = s1 + " - " + cmd.Connection.Database;

                cmd.CommandText = sql;
                cmd.CommandTimeout = timeout;

                return cmd.ExecuteScalar();
            }
            catch (SqlException ex)
            {
                if ((allowRetry) && (ex.ErrorCode == -2146232060) && (ex.Message == BROKEN_CONNECTION))
                {
                    s1 = s1 + Environment.NewLine + ex.Message + Environment.NewLine + "System will attempt to recover connection and retry...";

                    CloseConnection();

                    return ExSc(sql, timeout, false);
                }
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            finally
            {
                if (Log != null)
                {
                    TimeSpan duration = DateTime.Now.Subtract(start);
                    var mSecs = 1000 * duration.Seconds + duration.Milliseconds;
                    s1 = $"[{Thread.CurrentThread.ManagedThreadId}]  ({mSecs} ms) {s1} - {sql}";

                    Log.Write(s1, true, true);
                }
            }
        }

        /// <summary>
        /// This is the asynchronous scalar call. It has no broken-connection retry, so every
        /// exception is rethrown, as its inner exception when one exists, after the log line is
        /// written in finally.
        /// </summary>
        public async Task<object> ExScAsync(string sql, int timeout = TIMEOUT_Normal)
        {

            DateTime start = DateTime.Now;
            string s1 = start.ToShortTimeString();

            try
            {
                var cmd = new SqlCommand("", Connection);

                s1 = s1 + " - " + cmd.Connection.Database;

                cmd.CommandText = sql;
                cmd.CommandTimeout = timeout;

                return await cmd.ExecuteScalarAsync();

            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    s1 = s1 + " [ERROR - " + ex.Message + " (" + ex.InnerException.Message + ")]";
                    throw ex.InnerException;
                }

                s1 = s1 + " [ERROR - " + ex.Message + "]";
                throw;
            }
            finally
            {
                if (Log != null)
                {
                    TimeSpan duration = DateTime.Now.Subtract(start);
                    var mSecs = 1000 * duration.Seconds + duration.Milliseconds;
                    s1 = $"[{Thread.CurrentThread.ManagedThreadId}]  ({mSecs} ms) {s1} - {sql}";

                    Log.Write(s1, true, true);
                }
            }
        }
        /// <summary>
        /// Reads one tblBlob row by id. SequentialAccess lets the column be streamed into memory
        /// instead of buffered by the reader.
        /// </summary>
        public async Task<byte[]> GetBlob(int blob_id)
        {
            var sql = "select BlobContent from tblBlob where id = @id";

            using (var command = new SqlCommand(sql, Connection))
            {
                command.Parameters.AddWithValue("id", blob_id);

                using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
                {
                    // Returns null when no row matches or when BlobContent is NULL.
                    if ((await reader.ReadAsync()) && (!await reader.IsDBNullAsync(0)))
                    {
                        using (var data = reader.GetStream(0))
                        using (var memStream = new MemoryStream())
                        {
                            await data.CopyToAsync(memStream);

                            return memStream.ToArray();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Insert Into a BLOB table
        /// </summary>
        /// <param name="contents">file contents to insert</param>       
        /// <param name="context">Insert into vwFilesData (FileData) VALUES (@Data) or insert into tblBlob (BlobContent)</param>
        /// <returns></returns>
        public async Task<int> InsertBlob(byte[] contents, int context)
        {
            // Context 1 inserts into vwFilesData, and any other value inserts into tblBlob. The
            // statement runs with a 500-second timeout.
            var sql = "Insert into tblBlob (BlobContent) values (@Data)";

            if (context == 1)
            {
                sql = "Insert into vwFilesData (FileData) VALUES (@Data)";
            }

            var cmd = new SqlCommand("", Connection);

            var param = new SqlParameter("@Data", SqlDbType.VarBinary)
            {
                Value = contents
            };
            cmd.Parameters.Add(param);

            // Insert DB record
            cmd.CommandText = sql + $"; select @@identity;";
            cmd.CommandTimeout = 500;
            // @@identity comes back as a SQL numeric, which arrives as a decimal. It is unboxed as
            // decimal and then narrowed to int to give the new row id.
            return decimal.ToInt32((decimal)cmd.ExecuteScalar());


        }

        /// <summary>
        /// Appends to existing blob in table
        /// </summary>
        /// <param name="blobTable_id">The BLOB id</param>
        /// <param name="contents">contents to valueAppend</param>
        /// <param name="offset">end of file or different offset</param>
        /// <param name="context">where are we going to append to: FilesData or BlobData</param>      
        /// <returns></returns>
        public async Task AppendToBlob(int blobTable_id, byte[] contents, long offset,int context)
        {
            // For context 1, the bytes are concatenated onto the end of FileData. For any other
            // context, the statement below replaces this one.
            var sql = "UPDATE [tblBlob] SET [BlobContent] = [BlobContent] + @Data WHERE id = @id";

            if (context == 1)
            {
                sql = "Update vwFilesData SET [FileData] = [FileData] + @Data WHERE id = @id";
            }

            // For tblBlob the earlier statement is replaced by an offset write; context 1 keeps
            // the vwFilesData statement.
            if (context != 1)
            {
                // SQL Server's .WRITE replaces @Length bytes starting at @Offset with @Data. When
                // @Offset equals the current length, the bytes are appended. @Length is set to
                // contents.Length, so exactly the supplied bytes are written.
                sql = "UPDATE [tblBlob] SET [BlobContent].WRITE ( @Data, @Offset , @Length) WHERE id = @id";
            }

            try
            {
                var cmd = new SqlCommand("", Connection);

                var param = new SqlParameter("@Data", SqlDbType.VarBinary)
                {
                    Value = contents
                };

                cmd.Parameters.Add(param);
                // All four parameters are added in every case, even though the context 1 statement
                // only refers to @Data and @id.
                cmd.Parameters.Add(new SqlParameter("@Offset", offset));
                cmd.Parameters.Add(new SqlParameter("@Length", contents.Length));
                cmd.Parameters.Add(new SqlParameter("@id", blobTable_id));

                cmd.CommandTimeout = 500;
                
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
