/*
 * Wraps one MainDBContext built from the injected DbContext and user, and every repository reads
 * and writes through it. It commits staged changes through SaveChanges or BulkSaveChanges and runs
 * raw SQL. Most raw SQL methods borrow EF's own connection: they open it, execute, and close it in
 * a finally block. The two WithNewDBConnection methods instead open a separate SqlConnection using
 * the same connection string. Dispose disposes the wrapped context.
 */
using Base.Repository.Context;
using Base.Repository.User;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using AuditTrail.BL.IManagerFactory;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Base.Repository.UnitOfWorks
{
    public class UnitOfWork : IUnitOfWork, IDisposable
    {
        private MainDBContext _context = null;
        private IUserInfo _user = null;
        private bool disposed = false;
        /// <summary>
        /// This overload also passes the audit trail factory into MainDBContext. _context is always
        /// null at this point, so the context is always created.
        /// </summary>
        public UnitOfWork(IUserInfo user, DbContext DBContext, IAuditTrailManagerFactory IAuditTrailManagerFactory)
        {
            if (_context == null)
            {
                _context = new MainDBContext(user, DBContext, IAuditTrailManagerFactory);
            }
            _user = user;
        }

        public UnitOfWork(IUserInfo user, DbContext DBContext)
        {
            if (_context == null)
            {
                _context = new MainDBContext(user, DBContext);
            }
            _user = user;
        }

        /// <summary>
        /// All repositories built on this unit of work get the same instance. Their staged changes
        /// therefore share one change tracker and are committed by a single SaveChanges.
        /// </summary>
        public MainDBContext Context
        {
            get
            {
                if (_context != null)
                {
                    return _context;
                }
                else
                {
                    // Only reachable after _context is nulled, which nothing does; Dispose leaves
                    // it set.
                    throw new ArgumentNullException();
                }
            }
        }

        public void SaveChanges()
        {
            _context.SaveChanges();
        }
        public void BulkSaveChanges()
        {
            _context.BulkSaveChanges();
        }

        /// <summary>
        /// The context is disposed only when disposing is true. The flag is set either way, so a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal IUserInfo UserInfo
        {
            get
            {
                return _user;
            }
        }

        public IUserInfo GetUserInfo()
        {
            return _user;
        }
        /// <summary>
        /// Returns column 0 of the last row read, or an empty string when the query returns no
        /// rows. GetString throws if that value is DBNull or not a string.
        /// </summary>
        public string ExcuteScaler(string sqlText)
        {
            try
            {
                string result = string.Empty;
                using (DbCommand dbCommand = Context._dbContext.Database.GetDbConnection().CreateCommand())
                {
                    dbCommand.CommandText = sqlText;
                    dbCommand.CommandType = CommandType.Text;
                    // Opens the shared EF connection and closes it again, also on an exception.
                    Context._dbContext.Database.OpenConnection();
                    try
                    {
                        using (DbDataReader dbDataReader = dbCommand.ExecuteReader())
                        {
                            while (dbDataReader.Read())
                            {
                                result = dbDataReader.GetString(0);
                            }
                        }
                    }
                    finally
                    {
                        Context._dbContext.Database.CloseConnection();
                    }
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs the statement on EF's connection and discards the affected-row count.
        /// </summary>
        public void ExuteNoneQuery(string sqlStatement)
        {
            using DbCommand dbCommand = Context._dbContext.Database.GetDbConnection().CreateCommand();
            dbCommand.CommandText = sqlStatement;
            Context._dbContext.Database.OpenConnection();
            try
            {
                dbCommand.ExecuteNonQuery();
            }
            finally
            {
                Context._dbContext.Database.CloseConnection();
            }
        }
        /// <summary>
        /// When TimeOut is null, the command keeps the provider's default timeout.
        /// </summary>
        public void ExuteNoneQuerySettingTimeOut(string sqlStatement, int? TimeOut = default)
        {

            using DbCommand dbCommand = Context._dbContext.Database.GetDbConnection().CreateCommand();
            dbCommand.CommandText = sqlStatement;
            if (TimeOut.HasValue)
            {
                dbCommand.CommandTimeout = TimeOut.Value;
            }
            Context._dbContext.Database.OpenConnection();
            try
            {
                dbCommand.ExecuteNonQuery();
            }
            finally
            {
                Context._dbContext.Database.CloseConnection();
            }
        }
        /// <summary>
        /// Runs on its own SqlConnection, so the statement is outside EF's connection and any
        /// transaction open on it. The connection is closed when the using block ends.
        /// </summary>
        public void ExuteNoneQueryWithNewDBConnection(string sqlStatement)
        {
            DbConnection dbCon = Context._dbContext.Database.GetDbConnection();
            var ConnectionString = dbCon.ConnectionString;
            using (var dbConnection = new SqlConnection(ConnectionString))
            {
                var cmd = new SqlCommand(sqlStatement, dbConnection);
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Calls map once per row while the reader sits on that row, and collects the results in
        /// read order. The connection is closed when the using block ends.
        /// </summary>
        public List<T> ExuteQueryWithNewDBConnection<T>(string query, Func<DbDataReader, T> map)
        {
            DbConnection dbCon = Context._dbContext.Database.GetDbConnection();
            var ConnectionString = dbCon.ConnectionString;
            using (var dbConnection = new SqlConnection(ConnectionString))
            {
                var cmd = new SqlCommand(query, dbConnection);
                cmd.Connection.Open();

                using (var reader = cmd.ExecuteReader())
                {
                    var data = new List<T>();

                    while (reader.Read())
                    {
                        data.Add(map(reader));
                    }

                    return data;
                }
            }
        }
        /// <summary>
        /// Returns GetInt32(0) from the last row read, or 0 if there are no rows. A null
        /// sqlParamters list throws in the foreach.
        /// </summary>
        public int ExuteCountQuery(string sqlStatement, List<SqlParameter> sqlParamters)
        {
            int result = 0;
            using (DbCommand dbCommand = Context._dbContext.Database.GetDbConnection().CreateCommand())
            {
                dbCommand.CommandText = sqlStatement;
                foreach (SqlParameter item in sqlParamters)
                {
                    dbCommand.Parameters.Add(item);
                }
                Context._dbContext.Database.OpenConnection();
                try
                {
                    using (DbDataReader dbDataReader = dbCommand.ExecuteReader())
                    {
                        while (dbDataReader.Read())
                        {
                            result = dbDataReader.GetInt32(0);
                        }
                    }
                }
                finally
                {
                    Context._dbContext.Database.CloseConnection();
                }
            }

            return result;
        }
        /// <summary>
        /// Timeout is 10000 seconds. The connection is closed again after the rows are read.
        /// </summary>
        public List<T> ExecuteStoredProcedure<T>(string spName, List<(string paramName, object paramValue)> parameters, Func<DbDataReader, T> map)
        {
            using DbCommand command = Context._dbContext.Database.GetDbConnection().CreateCommand();
            command.CommandText = spName;
            command.CommandType = CommandType.StoredProcedure;
            command.CommandTimeout = 10000;
            if (parameters != null)
            {
                // Each name is used exactly as given, so it must match the procedure's parameter
                // name.
                foreach (var (paramName, paramValue) in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = paramName;
                    // A null paramValue is sent as DBNull.
                    parameter.Value = paramValue ?? DBNull.Value;

                    command.Parameters.Add(parameter);
                }
            }
            Context._dbContext.Database.OpenConnection();
            try
            {
                // The reader is disposed at the end of the try block, before the finally closes
                // the connection.
                using var reader = command.ExecuteReader();
                var data = new List<T>();

                while (reader.Read())
                {
                    data.Add(map(reader));
                }

                return data;
            }
            finally
            {
                Context._dbContext.Database.CloseConnection();
            }
        }
    }
}
