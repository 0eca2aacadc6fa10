/*
 * Passes itself to the OnRender callback, so the caller builds the fragment with access to this
 * template and its OwnerComponent.
 */
using System;
using Elvavex.Sites.Config;
using Elvavex.Sites.Database;
using Elvavex.Sites.IO;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Components
{
	public class TemplateContainer : ComponentBase, IDevComponentTemplate
	{

		[Parameter]
		public Func<IDevComponentTemplate, RenderFragment> OnRender { get; set; }

		[Parameter]
		public ComponentBase OwnerComponent { get; set; }

		/// <summary>
		/// If OnRender is not set, this call throws NullReferenceException.
		/// </summary>
		protected RenderFragment render() => OnRender(this);

	}
}
