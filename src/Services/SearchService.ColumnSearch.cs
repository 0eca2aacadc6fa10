using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Config;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Elvavex.Web.Services;

public partial class SearchService
{
	/// <summary>
	/// Keeps the rows in which every word of the term occurs in one of the columns (case
	/// insensitive), ordered by where the words occur: first by the first column, then by the next.
	/// </summary>
	protected virtual IQueryable<T> columnSearch<T>(SearchConfig<T> config, IQueryable<T> query, RepositoryDbContext ctx, string term)
		where T : ContentBase
	{
		var search = term?.ToLower() ?? "";
		var words = search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || config.Columns.Count == 0)
			return query;

		var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) });
		foreach (var word in words)
		{
			var p = Expression.Parameter(typeof(T));
			Expression any = null;
			foreach (var column in config.Columns)
			{
				var lower = Expression.Call(Expression.Property(p, ReflectionHelper.GetPropertyName(column.Expression)), nameof(string.ToLower), null);
				Expression found = Expression.Call(lower, contains, Expression.Constant(word));
				any = any == null ? found : Expression.OrElse(any, found);
			}
			query = query.Where(Expression.Lambda<Func<T, bool>>(any, p));
		}

		IOrderedQueryable<T> ordered = null;
		for (int i = 0; i < config.Columns.Count; i++)
		{
			// The Position of the column's search group: the mean index of the words in it.
			var group = CreateSearchPositionExpression(config.Columns[i].Expression, i, search);
			var position = ((MemberAssignment)((MemberInitExpression)group.Body).Bindings[2]).Expression;
			var byPosition = Expression.Lambda<Func<T, int>>(position, group.Parameters[0]);
			ordered = ordered == null ? query.OrderBy(byPosition) : ordered.ThenBy(byPosition);
		}
		return ordered;
	}
}
