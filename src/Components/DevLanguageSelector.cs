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

		/// <summary>
		/// This parameter is not read anywhere in this component.
		/// </summary>
		[Parameter]
		public Func<Dictionary<Site, Page>, Dictionary<Site, string>> OnGetPageUrls { get; set; }

		[Inject]
		private ISiteManager siteManager { get; set; } = null;

		protected LanguageSelectorModel model { get; set; }

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.AddContent(0, renderComponent()(this.model));
		}

		public override Task SetParametersAsync(ParameterView parameters)
		{
			return base.SetParametersAsync(parameters);
		}

		protected override async Task OnInitializedAsync()
		{
			// Rendering is suppressed while the model is built, and one render is requested
			// afterwards.
			using (withoutRender())
			{
				await base.OnInitializedAsync();

				this.model = new LanguageSelectorModel() { CurrentSite = this.site, CurrentPage = this.page };
				// The route values and RootSite decide which language URLs are returned for this
				// page.
				this.model.Languages = this.pageService.GetPageSitesUrls(this.page, this.frontRequestInfoService.GetRouteValues(), RootSite, true);
			}

			await this.InvokeAsync(StateHasChanged);



		}

		protected virtual RenderFragment<LanguageSelectorModel> renderComponent() => m => __builder2 =>
				{

					__builder2.OpenElement(1, "div");
					__builder2.AddAttribute(2, "class", "languages");

					if (m?.Languages != null)
					{
						foreach (var l in m.Languages)
						{
							__builder2.OpenElement(3, "a");
							__builder2.AddAttribute(4, "href", l.Value);
							// Sites are matched by FullName to mark the active one. The CSS class
							// uses the lowercased Name.
							__builder2.AddAttribute(5, "class", "site-" + l.Key.Name.ToLower() + " " + (m.CurrentSite.FullName == l.Key.FullName ? "active" : ""));
							// For admins with labels on, the link does not navigate, so the label
							// can be edited.
							__builder2.AddAttribute(6, "onclick", this.UseLabel && this.isAdmin ? "return false" : "");

							if (this.UseLabel)
							{
								__builder2.OpenElement(7, "span");
								__builder2.AddContent(8, this.Label("langselector-" + l.Key.Name, l.Key.GetTitle(), "front"));
								__builder2.CloseElement();
							}
							else
							{

								__builder2.OpenElement(9, "span");
								__builder2.AddContent(10, l.Key.GetTitle());
								__builder2.CloseElement();
							}
							__builder2.CloseElement();
						}
					}

					__builder2.CloseElement();
				};


	}
}
