/*
 * Carries one request's front-end context: site and page names, URL, route values, user name,
 * referer, role flags and a free-form value bag. It can be stored as JSON and rebuilt, and it
 * turns the stored names back into Site and Page objects when asked.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.JSInterop;
using Elvavex.Authentication;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection.Emit;
using System.Text.Json.Serialization;

namespace Elvavex.Web.Services;

public class FrontRequestInfo
{
	public bool IsAuthenticated { get; set; } = false;
	public bool IsAdmin { get; set; } = false;
	public bool IsSysadmin { get; set; } = false;
	/// <summary>
	/// Key under which FrontRequestInfoService saves and restores this object in
	/// PersistentComponentState.
	/// </summary>
	public static string InfoKey = "_FrontRequestInfo";

	public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

	public FrontRequestInfo()
	{ }

	public FrontRequestInfo(Site site, Page page)
	{
		SiteName = site?.FullName;
		PageName = page?.FullName;
	}

	public string SiteName { get; set; }
	public string PageName { get; set; }

	public string Url { get; set; }
	public Dictionary<string, object> RouteValues { get; set; }
	public string UserName { get; set; }
	public string Referer { get; set; }

	public Site GetSite()
	{
		return PersistableHelper.AsActual(new Site(SiteName));
	}

	public Page GetPage()
	{
		// An empty or null PageName gives null. Otherwise the site is resolved first and the page
		// is looked up within it.
		return string.IsNullOrEmpty(PageName) ? null : PersistableHelper.AsActual(new Page(GetSite(), PageName));
	}
}
