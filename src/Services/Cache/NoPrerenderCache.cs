using System.Threading.Tasks;
using Develop.Core.Helpers;
using Elvavex.Core.Cache;
using Elvavex.Core.Extensions;
using Microsoft.Extensions.Options;

namespace Elvavex.Web.Services.Cache;

/// <summary>
/// Provides a cache that actually does no caching. Can be used for unit testing.
/// </summary>
#pragma warning disable ASP0000
[Obsolete("Use ASP.NET prerender cache.", error:true)]
public class NoPrerenderCache : IPrerenderCache {

	/// <summary>
	/// The factory runs on every call and nothing is stored.
	/// </summary>
	public async Task<TResult> GetOrAdd<TResult> (string key, Func<Task<TResult>> factory) {
		return await factory();
	}

	 /// <summary>
	 /// Nothing is cached, so the serialized state is always an empty JSON object.
	 /// </summary>
	 public string Serialize() => "{}";
}
#pragma warning disable ASP0000
