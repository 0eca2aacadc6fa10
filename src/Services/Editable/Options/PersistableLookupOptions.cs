/*
 * Supplies lookup lists of persistable UUIDs for editor fields. The base class lists what All
 * returns for a filter object whose UUID is "*". The site-aware subclass restricts the list to the
 * site that GetSiteName returns, unless that is null or "*". Both prepend an empty choice when
 * AllowNull is set and keep entries that contain the search text, ignoring case. Each item is its
 * UUID string, used both as display text and as value.
 */
using System.Collections;
using System.Threading.Tasks;
using Elvavex.Persistency;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Controllers;

namespace Elvavex.Web.Services.Editable.Options;

public class PersistableLookupOptions<T> : LookupOptions where T : IPersistable, new()
{
	protected IPersistableService<T> persistableService;

	public PersistableLookupOptions(IPersistableService<T> persistableService)
	{
		this.persistableService = persistableService;
	}

	public override Task<IEnumerable> GetData(string search)
	{
		var filter = new T() { UUID = "*" };

		var list = persistableService.All(filter).Select(it => it.UUID);
		if (AllowNull)
			list = new[] { "" }.Union(list);
		// With a non-empty search, the empty entry drops out because "" contains no non-empty
		// text.
		return Task.FromResult<IEnumerable>(list.Where(it => string.IsNullOrEmpty(search) || it.Contains(search, StringComparison.OrdinalIgnoreCase)));
	}

	public override string GetLookupText(object item) => (string)item;

	public override Task<string> GetSelectedText(object selectedValue) => Task.FromResult((string)selectedValue);

	public override string GetValue(object item) => (string)item;
}



public class SitePersistableLookupOptions<T> : PersistableLookupOptions<T> where T : ISitePersistable, new() {

	public Func<string>? GetSiteName { get; set; }

	public SitePersistableLookupOptions(IPersistableService<T> persistableService) : base(persistableService) {
		this.persistableService = persistableService;
	}

	public override Task<IEnumerable> GetData(string search) {

		var siteName = GetSiteName != null ? GetSiteName() : null;

		var filter = new T();
		IEnumerable<string> list;

		// A null site or "*" lists objects across all sites.
		if (siteName != null && siteName != "*")
			// possibility to list all data accross sites, with GetSiteName returnimng "*"
			list = persistableService.All(it => it.SiteName == siteName).Select(it => it.UUID);
		else
			list = persistableService.All(filter).Select(it => it.UUID);

		if (AllowNull)
			list = new[] { "" }.Union(list);
		return Task.FromResult<IEnumerable>(list.Where(it => string.IsNullOrEmpty(search) || it.Contains(search, StringComparison.OrdinalIgnoreCase)));

	}
}
