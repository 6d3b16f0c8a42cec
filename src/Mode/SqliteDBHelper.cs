/*
 * Manages one SQLite connection shared by the whole process. The Connection property opens it
 * lazily from APPConst.DBConnectionStr and reopens it when it is closed or broken. Each helper
 * builds a command on it and runs it while holding lockObj; because lock is re-entrant, reading
 * Connection, which takes the same lock, inside those blocks does not deadlock. Only
 * ExecuteCommand(string) and GetDataSet(string) catch errors, and the other helpers pass
 * exceptions to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

namespace UploadImg.Mode
{
    public class SqliteDBHelper
    {
        /// <summary>
        /// Guards the shared connection. It is public, so code outside this class can lock on it
        /// too.
        /// </summary>
        public static object lockObj = new object();
        private static SQLiteConnection connection;

        public static SQLiteConnection Connection {
            get {
                lock (lockObj)
                {
                    string connStr = APPConst.DBConnectionStr;
                    if (connection == null)
                    {
                        connection = new SQLiteConnection(connStr);
                        connection.Open();
                    }
                    else if (connection.State == System.Data.ConnectionState.Closed)
                    {
                        connection.Open();
                    }
                    else if (connection.State == System.Data.ConnectionState.Broken)
                    {
                        // Open needs a closed connection, so a broken one is closed before it is
                        // reopened.
                        connection.Close();
                        connection.Open();
                    }
                    return connection;
                }
            }
        }

        /// <summary>
        /// Returns the affected row count, or -1 after logging an error. The commit runs only if
        /// ExecuteNonQuery succeeds; otherwise disposing the transaction rolls it back.
        /// </summary>
        public static int ExecuteCommand(string safeSql)
        {
            int result = 0;
            try
            {
                lock (lockObj)
                {
                    using (SQLiteTransaction trans = Connection.BeginTransaction())
                    {
                        SQLiteCommand cmd = new SQLiteCommand(safeSql, Connection);
                        result = cmd.ExecuteNonQuery();
                        //注意Commit（）
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// This overload has no transaction and no catch, so errors reach the caller.
        /// </summary>
        public static int ExecuteCommand(string sql, params SQLiteParameter[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            int result;
            lock (lockObj)
            {
                result = cmd.ExecuteNonQuery();
            }
            return result;
        }  

        /// <summary>
        /// ExecuteScalar returns null when no row comes back, which Convert.ToInt32 turns into 0; a
        /// database NULL value throws instead.
        /// </summary>
        public static int GetScalar(string safeSql)
        {
            SQLiteCommand cmd = new SQLiteCommand(safeSql, Connection);
            int result;
            lock (lockObj)
            {
                result = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return result;
        }

        /// <summary>
        /// Runs the fixed command text Pro_InsertOrder with CommandType.StoredProcedure and returns
        /// the first column of the first row as an int.
        /// </summary>
        public static int GetScalar(params SQLiteParameter[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = Connection;
            cmd.CommandText = "Pro_InsertOrder";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddRange(values);
            int result;
            lock (lockObj)
            {
                result = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return result;
        }

        public static int GetScalar(string sql, params SQLiteParameter[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            int result;
            lock (lockObj)
            {
                result = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return result;
        }

        /// <summary>
        /// The reader stays open on the shared connection after the lock is released, and the
        /// caller owns closing it.
        /// </summary>
        public static SQLiteDataReader GetReader(string safeSql)
        {
            SQLiteCommand cmd = new SQLiteCommand(safeSql, Connection);
            SQLiteDataReader result;
            lock (lockObj)
            {
                result = cmd.ExecuteReader();
            }
            return result;
        }

        public static SQLiteDataReader GetReader(string sql, params SQLiteParameter[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            SQLiteDataReader result;
            lock (lockObj)
            {
                result = cmd.ExecuteReader();
            }
            return result;
        }

        /// <summary>
        /// Returns the first table, or null after logging an error, including when the statement
        /// yields no result set and Tables[0] throws.
        /// </summary>
        public static DataTable GetDataSet(string safeSql)
        {

            DataTable result;
            try
            {
                DataSet ds = new DataSet();
                SQLiteCommand cmd = new SQLiteCommand(safeSql, Connection);
                SQLiteDataAdapter sqliteDataAdapter;
                lock (lockObj)
                {
                    sqliteDataAdapter = new SQLiteDataAdapter(cmd);
                    sqliteDataAdapter.Fill(ds);
                }
                result = ds.Tables[0];
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
                result = null;
            }
            return result;
        }


        /// <summary>
        /// The adapter is returned unfilled; the caller runs Fill.
        /// </summary>
        public static SQLiteDataAdapter GetDataAdapter(string safeSql)
        {
            SQLiteCommand cmd = new SQLiteCommand(safeSql, Connection);
            SQLiteDataAdapter result;
            lock (lockObj)
            {
                result = new SQLiteDataAdapter(cmd);
            }
            return result;
        }

        /// <summary>
        /// This overload has no catch, so errors, and a statement that returns no table, throw to
        /// the caller.
        /// </summary>
        public static DataTable GetDataSet(string sql, params SQLiteParameter[] values)
        {
            DataSet ds = new DataSet();
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            SQLiteDataAdapter sqliteDataAdapter;
            lock (lockObj)
            {
                sqliteDataAdapter = new SQLiteDataAdapter(cmd);
                sqliteDataAdapter.Fill(ds);
            }
            return ds.Tables[0];
        }
    }
}
