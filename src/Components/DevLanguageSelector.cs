/*
 * Renders links to the current page's versions on the other language sites. During initialization
 * the base loads the site and page. The model is then filled from pageService.GetPageSitesUrls
 * with the route values and RootSite, and one render is requested. renderComponent is virtual. Its
 * default output is a div.languages with one anchor for each site, and the current site is marked
 * active.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Middlewares;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Sites.Services.AccessControl;
using Elvavex.Web.Components.Models;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components
{
    public class DevLanguageSelector : FrontComponentBase
    {

		[Inject]
		private PageService pageService { get; set; } = null;

		[Parameter]
		public string RootSite { get; set; }

		[Parameter]
		public bool UseLabel { get; set; } = false;

		[Parameter]
		public Func<Dictionary<Site, Page>, Dictionary<Site, string>> OnGetPageUrls { get; set; }

		[Inject]
		private ISiteManager siteManager { get; set; } = null;

		protected LanguageSelectorModel model { get; set; }

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			// The model is null until initialization finishes, and renderComponent copes with that
			// through m?.Languages.
			builder.AddContent(0, renderComponent()(this.model));
		}

		public override Task SetParametersAsync(ParameterView parameters)
		{
			return base.SetParametersAsync(parameters);
		}

		protected override async Task OnInitializedAsync()
		{
			using (withoutRender())
			{
				await base.OnInitializedAsync();

				this.model = new LanguageSelectorModel() { CurrentSite = this.site, CurrentPage = this.page };
				// Languages maps each site to the URL its anchor links to.
				this.model.Languages = this.pageService.GetPageSitesUrls(this.page, this.frontRequestInfoService.GetRouteValues(), RootSite, true);
			}

			// The render is requested after the withoutRender scope has ended, once the model is
			// complete.
			await this.InvokeAsync(StateHasChanged);



		}

		protected virtual RenderFragment<LanguageSelectorModel> renderComponent() => m => builder =>
				{

					builder.OpenElement(1, "div");
					builder.AddAttribute(2, "class", "languages");

					if (m?.Languages != null)
					{
						foreach (var l in m.Languages)
						{
							builder.OpenElement(3, "a");
							builder.AddAttribute(4, "href", l.Value);
							// For a site named "EN" that is also the current site by FullName, the
							// class is "site-en active"; for other sites the class ends with a
							// trailing space.
							builder.AddAttribute(5, "class", "site-" + l.Key.Name.ToLower() + " " + (m.CurrentSite.FullName == l.Key.FullName ? "active" : ""));
							// With labels shown to an admin, clicking cancels navigation;
							// otherwise the attribute is empty.
							builder.AddAttribute(6, "onclick", this.UseLabel && this.isAdmin ? "return false" : "");

							if (this.UseLabel)
							{
								builder.OpenElement(7, "span");
								// The label key is built from the site name, for example
								// "langselector-EN", with the site title as the second argument.
								builder.AddContent(8, this.Label("langselector-" + l.Key.Name, l.Key.GetTitle(), "front"));
								builder.CloseElement();
							}
							else
							{

								builder.OpenElement(9, "span");
								builder.AddContent(10, l.Key.GetTitle());
								builder.CloseElement();
							}
							builder.CloseElement();
						}
					}

					builder.CloseElement();
				};


	}
}
