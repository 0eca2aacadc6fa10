/*
 * Generic base component that holds a state object of type T taken from IStateManager_old<T>.
 * Before each parameter set it reloads State and subscribes to OnStateChanged, which replaces
 * State and, if RefreshOnStateChanged is true, re-renders. ChangeState stores State back through
 * the manager.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Services;
using Elvavex.Navigation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Elvavex.Web.Components
{
	public class StateComponent<T> : ComponentBase, IDisposable where T : class
	{

		[Inject]
		protected IStateManager_old<T> stateManager { get; set; }

		protected T State;

		protected bool RefreshOnStateChanged = true;

		public override async Task SetParametersAsync(ParameterView parameters)
		{
			// State is loaded before base.SetParametersAsync, so it is ready for the lifecycle
			// methods that base call runs.
			this.State = await this.stateManager.GetStateAsync();

			await base.SetParametersAsync(parameters);

			// Parameters are set many times, so the handler is removed before it is added again and
			// stays subscribed once, for Dispose to remove.
			this.stateManager.OnStateChanged -= StateHasChanged;
			this.stateManager.OnStateChanged += StateHasChanged;
		}

		protected virtual async Task StateHasChanged(T arg, string key)
		{
			this.State = arg;
			if (this.RefreshOnStateChanged)
				await this.InvokeAsync(StateHasChanged);
		}

		protected virtual async Task ChangeState(T newState = null)
		{
			// With no argument, the current State is saved again unchanged.
			if (newState != null)
				this.State = newState;

			// The key argument is always null here.
			await stateManager.SetStateAsync(State, null);
		}


		public virtual void Dispose()
		{
			this.stateManager.OnStateChanged -= StateHasChanged;
		}
	}

}
