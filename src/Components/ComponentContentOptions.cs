/*
 * Options object with one settable flag, RenderDevcomponent, which starts as true unless a caller
 * sets it otherwise.
 */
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
	public class ComponentContentOptions
	{

		public bool RenderDevcomponent { get; set; } = true;
	}
}
