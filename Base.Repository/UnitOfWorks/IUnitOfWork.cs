using Base.Repository.Context;
using Base.Repository.User;
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Base.Repository.UnitOfWorks
{
    /// <summary>
    /// Interface IUnitOfWork
    /// </summary>
    /// <seealso cref="IDisposable" />
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        MainDBContext Context { get; }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        void SaveChanges();


        /// <summary>
        /// The bulk counterpart of SaveChanges on the same Context. Z.EntityFramework.Extensions
        /// supplies BulkSaveChanges for Entity Framework Core contexts. Callers should choose one
        /// save path per batch of changes.
        /// </summary>
        void BulkSaveChanges();

        /// <summary>
        /// Gets the user information.
        /// </summary>
        /// <returns>IUserInfo.</returns>
        IUserInfo GetUserInfo();

        /// <summary>
        /// Excature Scaler Query.
        /// </summary>
        /// <returns>String.</returns>
        string ExcuteScaler(string sqlText);
        /// <summary>
        /// Excutes the none query.
        /// </summary>
        /// <param name="sqlStatement">The SQL statement.</param>
        void ExuteNoneQuery(string sqlStatement);


        /// <summary>
        /// Excutes the none query with new dbconnection.
        /// </summary>
        /// <param name="sqlStatement">The SQL statement.</param>
        void ExuteNoneQueryWithNewDBConnection(string sqlStatement);

        /// <summary>
        /// Excutes the query with new dbconnection.
        /// </summary>
        /// <param name="query">The SQL query.</param>
        /// <param name="map">The row mapping.</param>
        /// <returns>List&lt;T&gt;.</returns>
        List<T> ExuteQueryWithNewDBConnection<T>(string query, Func<DbDataReader, T> map);

        /// <summary>
        /// Excutes the count query.
        /// </summary>
        /// <param name="sqlStatement">The SQL statement.</param>
        /// <param name="sqlParamters">The SQL paramters.</param>
        int ExuteCountQuery(string sqlStatement, List<SqlParameter> sqlParamters);

        /// <summary>
        /// Executes the SQL queryusing Custom Stored Procedure.
        /// </summary>
        /// <returns></returns>
        List<T> ExecuteStoredProcedure<T>(string spName, List<(string paramName, object paramValue)> parameters, Func<DbDataReader, T> map);

        /// <summary>
        ///  Excutes the none query setting time out.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="TimeOut"></param>


        void ExuteNoneQuerySettingTimeOut(string sqlStatement, int? TimeOut = null);


    }
}
