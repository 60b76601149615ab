/*
 * Builds a LINQ expression predicate that matches elements whose selected value equals any item of
 * a list. It serves callers that need an expression tree rather than a compiled delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Base.Support
{
    public class RepositoryExtensions
    {
        /// <summary>
        /// For selector x =&gt; x.Id and values {3, 7}, the result is x =&gt; (x.Id == 3) | (x.Id
        /// == 7). The selector's own parameter and body are reused in every comparison.
        /// </summary>
        public Expression<Func<TElement, bool>> buildOrExpression<TElement, TValue>(Expression<Func<TElement, TValue>> valueSelector,IEnumerable<TValue> values)
        {
            if (null == valueSelector)
            {
                throw new ArgumentNullException("valueSelector");
            }
            if (null == values)
            {
                throw new ArgumentNullException("values");
            }

            var pe = valueSelector.Parameters.Single();

            // An empty list yields a predicate that is always false, so filtering with it matches
            // nothing.
            if (!values.Any())
            {
                return e => false;
            }

            var equals = values.Select(value => (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue))));

            // Expression.Or on bool operands is a logical OR that does not short-circuit. Note
            // that values is enumerated twice, once by Any and again by Select.
            var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));

            return Expression.Lambda<Func<TElement, bool>>(body, pe);
        }

    }
}
