/*
 * Keeps a static registry of search configurations keyed by string and runs searches over content
 * entities through a RepositoryDbContext. Search builds its query in a fixed order: the caller's
 * filter, the published-only filter, the configured custom or column search, the result cap and
 * then paging. A configuration must be registered with AddSearchConfig before Search,
 * GetItemConfig or GetItemTitle look it up by key and entity type. CreateSearchPositionExpression
 * builds a projection that scores how early the search words appear in one column.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Elvavex.Web.Services;

public partial class SearchService
{
	/// <summary>
	/// Position given to a word that is not found, and to every item when the search text is blank.
	/// </summary>
	public const int MaxPosition = 1000000;

	public virtual IEnumerable<T> Search<T>(string term, string searchConfigKey, int page = 0, Func<RepositoryDbContext, IQueryable<T>, IQueryable<T>> customFiltr = null, string repositoryName = "base"
		, bool filterVisibility = true)
		where T : ContentBase
	{
		var config = getConfig<T>(searchConfigKey);

		using var ctx = RepositoryDbContext.Create(repositoryName);

		IQueryable<T> query = ctx.Set<T>().AsQueryable();
		if (customFiltr != null)
			query = customFiltr(ctx, query);
		// With filterVisibility true, only entities whose Published is true are returned.
		if (filterVisibility)
			query = query.Where(it => it.Published == true);

		switch (config)
		{
			// getConfig already checks the type, so the default branch is reached only if that
			// lookup is overridden.
			case SearchConfig<T> cfg:
				switch (cfg.SearchType)
				{
					case SearchType.Custom:
						if (cfg.CustomSearch == null)
							throw new Exception($"SearchQuery of search config '{cfg.Key}' is null - cannot be in Custom type..");
						query = cfg.CustomSearch(query, ctx, term);
						break;
					case SearchType.Columns:
						query = columnSearch<T>(cfg, query, ctx, term);
						break;
					default:
						throw new Exception($"{cfg.SearchType} search is not implemented yet.");
				}

				break;
			default:
				throw new NotImplementedException($"Search config type {config.GetType()} is not implemented.");
		}

		// The cap is applied before paging, so pages are cut from the capped result set.
		if (config.MaxResults > 0)
			query = query.Take(config.MaxResults);
		if (config.PageSize > 0)
		{
			// An exact total is used when a count can be taken. A null count falls through to the
			// estimate below.
			int? totalCount = EfCoreHelper.CountWithTry(query, ctx);
			if (totalCount != null)
				return new PagedList<T>(query, page, config.PageSize, totalCount);

			// The estimate fetches up to two pages starting at the requested one. For PageSize 20
			// and page 3, it skips 60 and takes 40. If all 40 come back, the total is 100, which
			// signals one more page, and only the first 20 items are returned.
			var queryFast = query
					.Skip(page * config.PageSize)
					.Take(2 * config.PageSize);
			var queryFastArray = queryFast.ToArray();
			totalCount = queryFastArray.Count() + page * config.PageSize;


			return new PagedList<T>(queryFastArray.Take(config.PageSize), page, config.PageSize, totalCount.Value);

		}
		// Without a page size, the whole query is materialized.
		return query.ToList();
	}

	protected virtual SearchConfig<T> getConfig<T>(string searchConfigKey)
		where T : ContentBase
	{
		// The key must already be registered and must match the entity type T, otherwise an
		// exception is thrown.
		var config = _searchConfigs.GetValue<ISearchConfig>(searchConfigKey, null);
		if (config == null)
			throw new Exception("Search config with key " + searchConfigKey + " is not registered.");
		if (!(config is SearchConfig<T>))
			throw new Exception($"Search config with key {searchConfigKey} is not of type SearchConfig<{typeof(T).Name}>.");
		return (SearchConfig<T>)config;
	}

	/// <summary>
	/// Projection that pairs a content item with a caller-given weight and a match position.
	/// </summary>
	public class SearchGroup<T>
	{
		public T Content { get; set; }
		public int Weight { get; set; }
		public int Position { get; set; }
	}
	public System.Linq.Expressions.Expression<Func<T, SearchGroup<T>>> CreateSearchPositionExpression<T>(Expression<Func<T, object>> cExpression, int weight, string search)
	{
		var p = Expression.Parameter(typeof(T));
		// Template whose bindings are reused below; for blank search text it is returned as is,
		// with Position set to MaxPosition.
		Expression<Func<T, SearchGroup<T>>> expressionSearchGroup = t => new SearchGroup<T> { Content = t, Weight = weight, Position = MaxPosition };

		if (string.IsNullOrWhiteSpace(search))
			return expressionSearchGroup;

		// The selected member is read by name and must be a string, because ToLower and IndexOf
		// are called on it.
		var exp1 = Expression.Property(p, ReflectionHelper.GetPropertyName(cExpression));

		var toLower = Expression.Call(exp1, "ToLower", null);
		var searchArray = search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		Expression exp3 = null;
		foreach (var searcFor in searchArray)
		{
			// Each space-separated word is matched case-insensitively; a miss (IndexOf −1) counts
			// as MaxPosition.
			Expression exp22 = Expression.Call(toLower, "IndexOf", null, Expression.Constant(searcFor.ToLower()));
			exp22 = Expression.Condition(Expression.GreaterThanOrEqual(exp22, Expression.Constant(0)), exp22, Expression.Constant(MaxPosition));
			// Positions are summed and then averaged over the words. For "red car" in "my red
			// car", the positions are 3 and 7, giving an average of 5. One missing word pushes the
			// average to at least 500000.
			if (exp3 == null)
				exp3 = exp22;
			else exp3 = Expression.Add(exp3, exp22);
		}

		// Calculate average of positions
		if (searchArray.Length > 1)
			exp3 = Expression.Convert(Expression.Divide(exp3, Expression.Constant(searchArray.Length)), typeof(int));

		// copy asssignments from original expressionSearchGroup.Body
		var bindings = ((MemberInitExpression)expressionSearchGroup.Body).Bindings.Select(it => (MemberAssignment)it).ToList();

		// The lambda is rebuilt on parameter p, because the template's own parameter can't be
		// reused. The binding indexes follow the template's order: Content, Weight, Position.
		expressionSearchGroup = Expression.Lambda<Func<T, SearchGroup<T>>>(Expression.MemberInit(
				Expression.New(typeof(SearchGroup<T>)),
				Expression.Bind(bindings[0].Member, p),
				Expression.Bind(bindings[1].Member, bindings[1].Expression),
				Expression.Bind(bindings[2].Member, exp3)

			), p);

		return expressionSearchGroup;
	}


	public void AddSearchConfig(ISearchConfig cfg)
	{
		lock (_searchConfigs)
		{
			// A duplicate key throws, and the existing config is kept.
			if (_searchConfigs.ContainsKey(cfg.Key))
				throw new Exception("SearchConfig with key " + cfg.Key + " already exist.");
			_searchConfigs.Add(cfg.Key, cfg);
		}
	}
	public SearchConfig<T> AddSearchConfig<T>(string key, Action<SearchConfig<T>> customize, params Expression<Func<T, object>>[] columns)
	where T : ContentBase
	{
		// Each column expression is wrapped in a SearchColumn and passed to the overload below.
		return AddSearchConfig(key, customize, columns.Select(it => new SearchColumn<T> { Expression = it }).ToArray());
	}

	/// <summary>
	/// Static, so every SearchService instance shares the same registry.
	/// </summary>
	private static Dictionary<string, ISearchConfig> _searchConfigs= new Dictionary<string, ISearchConfig>();
	public SearchConfig<T> AddSearchConfig<T>(string key, Action<SearchConfig<T>> customize, params SearchColumn<T>[] columns)
		where T : ContentBase
	{
		SearchConfig<T> result;
		lock (_searchConfigs)
		{
			if (_searchConfigs.ContainsKey(key))
				throw new Exception("SearchConfig with key " + key + " already exist.");
			result = new SearchConfig<T>(key);
			// The config is registered before its columns and customize callback are applied, so
			// it is already visible under its key while those run.
			_searchConfigs.Add(key, result);
		}
		result.Columns.AddRange(columns);
		customize?.Invoke(result);
		return result;
	}

	public Elvavex.Config.IModuleConfig GetItemConfig<T>(string autocompleteSearchConfigKey, string siteName)
		where T : ContentBase
	{
		var cfg = getConfig<T>(autocompleteSearchConfigKey);
		// Returns null when the config has no module-config callback.
		return cfg.OnGetItemModuleConfig?.Invoke(siteName);

	}

	public string GetItemTitle<T>(string autocompleteSearchConfigKey, T item)
		where T : ContentBase
	{
		var cfg = getConfig<T>(autocompleteSearchConfigKey);
		return cfg.OnGetItemTitle?.Invoke(item);
	}
}
