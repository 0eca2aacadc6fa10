/*
 * Shows the text log kept by DebugHelper as HTML, with each newline turned into a br tag, next to
 * a Clear button. The component subscribes to the DebugHelper.OnLog event while its parameters are
 * set and re-renders whenever a log entry is raised. Dispose removes the subscription.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Sites.Caching;
using Elvavex.Sites.Services.AccessControl;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components
{
	// Test komponenty
	public class DebugComponent : FrontComponentBase, IDisposable
	{
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddMarkupContent(1, "\r\n    Debug component\r\n    <br>\r\n    log: ");
			builder.OpenElement(2, "button");
			builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clearLog));
			builder.AddContent(4, "Clear");
			builder.CloseElement();
			builder.AddMarkupContent(5, "<br>\r\n    ");
			builder.AddContent(6, (MarkupString)DebugHelper.GetLog().Replace(System.Environment.NewLine, "<br />"));
			builder.CloseElement();
		}

		/// <summary>
		/// Parameters are set many times, so the handler is removed before it is added again and
		/// stays subscribed once, for Dispose to remove.
		/// </summary>
		public override Task SetParametersAsync(ParameterView parameters)
		{
			DebugHelper.OnLog -= onlog;
			DebugHelper.OnLog += onlog;
			return base.SetParametersAsync(parameters);
		}

		private void onlog(object sender, EventArgs e)
		{
			// InvokeAsync runs StateHasChanged on the renderer's dispatcher, whichever thread
			// raised OnLog.
			InvokeAsync(StateHasChanged);
		}

		private void clearLog()
		{
			DebugHelper.ClearLog();
			// Once the log is empty, one new entry records the clearing.
			DebugHelper.Debug(this, "Log cleared.");
		}

		public override void Dispose()
		{
			base.Dispose();
			// OnLog is reached through the type, so the subscription does not end with the
			// component; removing it stops a disposed component from being kept and re-rendered.
			DebugHelper.OnLog -= onlog;
		}
	}
}
