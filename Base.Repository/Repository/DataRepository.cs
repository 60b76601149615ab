/*
 * Builds a key-to-value dictionary from rows of entity set T by composing expression trees at run
 * time. The DbSet comes from the unit of work's context, and the organization filter comes from
 * the injected user info. For each requested key, the code filters to rows whose EntityID equals
 * the user's OrgId or 0. It then finds the first row whose key column equals that key and reads
 * the value column from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Repository.User;
using Base.Repository.UnitOfWorks;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Base.Repository.Repository;

public abstract class DataRepository<T, TKey> : IDataRepository<T, TKey> where T : class
{
    protected readonly IUnitOfWork _unitOfWork;
    protected readonly DbSet<T> _objectSet;
    protected readonly IUserInfo _UserInfo;

    public DataRepository(IUnitOfWork unitOfWork, IUserInfo UserInfo)
    {
        _unitOfWork = unitOfWork;
        _objectSet = unitOfWork.Context.SetDbSet<T>();
        _UserInfo = UserInfo;
    }
    public Dictionary<string, string> GetConfigurationValuebyListKeyName(List<string> items, string KeyColumnName, string ValueColumnName)
    {
        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        ParameterExpression pe = Expression.Parameter(typeof(T), typeof(T).Name);
        MemberExpression left = Expression.Property(pe, "EntityID");

        // Both constants are converted to EntityID's own type so that Expression.Equal gets
        // operands of the same type, whatever numeric or nullable type the property has.
        UnaryExpression constant = Expression.Convert(Expression.Constant(_UserInfo.OrgId), left.Type);
        UnaryExpression constant2 = Expression.Convert(Expression.Constant(0), left.Type);

        // A row qualifies if it belongs to the user's organization or is a shared row with
        // EntityID 0.
        BinaryExpression body = Expression.Or(Expression.Equal(left, constant), Expression.Equal(left, constant2));

        var BaseWherelambda = Expression.Lambda<Func<T, bool>>(body, pe);

        foreach (var item in items)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            // Get Column Name from Entity.
            var getColName = Expression.PropertyOrField(parameter, KeyColumnName);
            // Compare Value Column with Key.
            var comparison = Expression.Equal(getColName, Expression.Constant(item));
            // Get Value From CurrentEntity. 
            var prop = Expression.PropertyOrField(parameter, ValueColumnName);

            var valueLambda = Expression.Lambda<Func<T, object>>(prop, parameter);

            // Each key runs its own query. There is no ordering, so if several rows match a key,
            // the row the database returns first wins.
            var curntEntity = _objectSet.Where(BaseWherelambda).FirstOrDefault(Expression.Lambda<Func<T, bool>>(comparison, parameter));

            // A missing row gives an empty string, and a null value column gives null through
            // value?.ToString().
            var value = curntEntity != null ? valueLambda.Compile().Invoke(curntEntity) : "";

            // Dictionary.Add throws ArgumentException if the same key appears twice in items.
            keyValuePairs.Add(item, value?.ToString());
        }

        return keyValuePairs;
    }
}
