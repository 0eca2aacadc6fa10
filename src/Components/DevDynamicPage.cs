/*
 * Renders a page's dynamic items as a column of div blocks. It can add a head block first and, for
 * admins, a block for a new item at the end. OnInitialized builds a DynamicPageModel once from the
 * page's DynamicItems, sorted by Order, and gets each item's render fragment from pageItemFactory.
 * It caches the model in IMemoryCache under a key made from the site and page names.
 * BuildRenderTree only reads that model. Admin entries expire after one millisecond, so each admin
 * visit rebuilds the model, and other entries use a 30-minute sliding expiration.
 */
using System;
using System.Linq;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Web.Components
{
	public class DevDynamicPage : ComponentBase
	{
		protected DynamicPageModel pageModel;
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "dynamic-page");

			// A null model or item list still yields the empty outer dynamic-page div.
			if (pageModel?.Items != null)
			{
				// Header is null when the model was built with RenderPageHead false, so both the
				// flag and the delegate are checked.
				if (this.RenderPageHead && this.pageModel.Header != null)
				{
					builder.OpenElement(2, "div");
					builder.AddAttribute(3, "class", "dynamic-page-head");
					builder.AddContent(4, this.pageModel.Header());
					builder.CloseElement();
				}

				foreach (DynamicPageModelItem item in this.pageModel.Items)
				{
					builder.OpenElement(5, "div");
					builder.AddAttribute(6, "class", "dynamic-page-block dynamic-page-block-" + item.Type);
					builder.AddAttribute(7, "id", "dynamic-page-block-" + item.UUID);
					// Keying by UUID lets Blazor match blocks across renders by identity rather
					// than position when the order changes.
					builder.SetKey(item.UUID);
					builder.AddContent(8, item.Render());
					builder.CloseElement();
				}

				// Empty is only built when IsAdmin was true at creation, so it is checked together
				// with the flag.
				if (this.IsAdmin && this.pageModel.Empty != null)
				{
					builder.OpenElement(9, "div");
					builder.AddAttribute(10, "class", "dynamic-page-block");
					builder.AddAttribute(11, "id", "dynamic-page-block-new");
					builder.AddContent(12, this.pageModel.Empty());
					builder.CloseElement();
				}
			}

			builder.CloseElement();
		}

		[Parameter]
		public bool RenderPageHead { get; set; }

		[Parameter]
		public Elvavex.Web.Models.Page DynamicPage { get; set; }

		[Parameter]
		public bool IsAdmin { get; set; }

		[Inject]
		private IMemoryCache cache { get; set; }

		[Inject]
		private IPageItemFactory pageItemFactory { get; set; }

		/// <summary>
		/// For a site named "main" and a page FullName of "home", the key is "dynPage_main_home".
		/// </summary>
		protected virtual string appDataKey => "dynPage_" + DynamicPage.SiteName + "_" + DynamicPage.FullName;

		protected override void OnInitialized()
		{
			this.pageModel = cache.GetValueOrCreate(appDataKey, opts =>
			{

				// One millisecond makes an admin entry stale almost immediately; non-admin entries
				// stay as long as they are read within 30 minutes.
				if (this.IsAdmin)
					opts.AbsoluteExpirationRelativeToNow = TimeSpan.FromMilliseconds(1);
				else
					opts.SlidingExpiration = TimeSpan.FromMinutes(30);

				return new DynamicPageModel
				{
					Header = this.RenderPageHead ? this.pageItemFactory.CreateService(this.DynamicPage, Elvavex.Web.Models.DynamicPageItem.PageHeadItem).RenderComponent() : null,
					Items = this.DynamicPage.DynamicItems.OrderBy(it => it.Order).Select(it => new DynamicPageModelItem
					{
						UUID = it.UUID,
						Type = it.TypeName,
						Render = this.pageItemFactory.CreateService(this.DynamicPage, it).RenderComponent()
					}).ToList(),

					Empty = this.IsAdmin ? this.pageItemFactory.CreateService(this.DynamicPage, DynamicPageItem.EmptyItem).RenderComponent() : null
				};
			}, this.IsAdmin);

			// The logged count is -1 when Items is null.
			DebugHelper.Debug(this, $"DevDynamicPage OnInitialized( items.Count() = {this.pageModel.Items?.Count() ?? -1} )");

			base.OnInitialized();
		}
	}
}
