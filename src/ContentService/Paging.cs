/*
 * Optionally reorders a query by a property named at runtime, then counts the rows and reads one
 * page. The sort is built as an expression-tree call to Queryable.OrderBy or OrderByDescending, so
 * the database provider can translate it like a written OrderBy. The count runs on the whole query
 * before Skip and Take, so each call sends two queries.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SERP.ContentService.Models;
using SERP.Framework.Common;

namespace SERP.ContentService.Business
{
    public static class Paging
    {
        /// <summary>
        /// Sorts the query by queryModel.Sort, when given, and reads the page that queryModel names.
        /// </summary>
        public static async Task<Pagination<T>> ToPaginationAsync<T>(this IQueryable<T> query, ArticleRelationQueryModel queryModel)
        {
            if (!string.IsNullOrEmpty(queryModel.Sort))
            {
                // For example, "-title" gives the name "title" and a descending sort. TrimStart
                // removes every leading dash, so "--title" is read the same way.
                var name = queryModel.Sort.TrimStart('-');
                // IgnoreCase lets "title" match Title. A name that matches no public property
                // throws ArgumentException, which ApiControllerBase turns into a 400 response.
                var property = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"Cannot sort by '{name}'.");
                var item = Expression.Parameter(typeof(T));
                // This OrderBy is applied last, so it becomes the primary order ahead of any
                // ordering the caller already applied.
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable),
                    queryModel.Sort.StartsWith('-') ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy),
                    new[] { typeof(T), property.PropertyType },
                    query.Expression, Expression.Quote(Expression.Lambda(Expression.Property(item, property), item))));
            }

            var total = await query.CountAsync();
            return new Pagination<T>
            {
                Content = await query.Skip((queryModel.CurrentPage - 1) * queryModel.PageSize).Take(queryModel.PageSize).ToListAsync(),
                Page = queryModel.CurrentPage,
                Size = queryModel.PageSize,
                TotalElements = total,
                TotalPages = (total + queryModel.PageSize - 1) / queryModel.PageSize
            };
        }
    }
}
