/*
 * Base component for the app root that links each render to a session and request state. On every
 * parameter set it uses the SessionKey parameter, or the key from SessionStateService when none is
 * given, to set the distributed session. It then passes FrontInfo to frontRequestInfoService if
 * that service has no state yet. After each render it lets brdService and then stateManager do
 * their after-render work.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Web.Services;
using Elvavex.Web.Services.State;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components
{

	public class ElvavexAppBase : ComponentBase
	{
		[Parameter]
		public FrontRequestInfo FrontInfo { get; set; }

		[Parameter]
		public string SessionKey { get; set; }

		[Inject]
		protected FrontRequestInfoService frontRequestInfoService { get; set; }

		[Inject]
		private DistributedSessionCreator sessionCreator { get; set; }

		[Inject]
		private SessionStateService session { get; set; }

		[Inject]
		private BlazorRenderDependService brdService { get; set; }

		[Inject]
		private HttpContextService contextService { get; set; }

		[Inject]
		private IStateManager stateManager { get; set; }

		protected override async Task OnParametersSetAsync()
		{
			if (string.IsNullOrEmpty(this.SessionKey))
				this.SessionKey = this.session.GetSessionKey();

			// The session is set before base.OnParametersSetAsync and before request state is
			// passed on.
			await sessionCreator.SetSessionAsync(this.SessionKey);

			await base.OnParametersSetAsync();

			// ForceState is only applied while the service reports no state loaded, so a loaded
			// state is not overwritten.
			if (this.FrontInfo != null && !this.frontRequestInfoService.StateLoaded)
				this.frontRequestInfoService.ForceState(this.FrontInfo);

		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await brdService.AfterRenderAsync(firstRender);
			await this.stateManager.AfterRenderAsync(firstRender);
			await base.OnAfterRenderAsync(firstRender);
		}

	}
}
