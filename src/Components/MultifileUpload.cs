/*
 * Thin wrapper that renders fileManager's multi-file upload UI. When that UI calls onInit, the
 * component stores the args, copies ModalProgress and MaxUploadSize into them and sets Uploaded so
 * each file goes on to OnUpload. It then passes the args to the parent's OnInit. Open delegates to
 * the stored args.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Sites.Exceptions;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
namespace Elvavex.Web.Components
{

    public class MultifileUpload : ComponentBase
	{

		[Inject]
		private IFileManagerService fileManager { get; set; } = null!;

		[Parameter]
		public bool ModalProgress { get; set; } = true;

		[Parameter]
		public Microsoft.AspNetCore.Components.EventCallback<Elvavex.Web.Services.IFileUploadInfo> OnUpload { get; set; }

		[Parameter]
		public Microsoft.AspNetCore.Components.EventCallback<Elvavex.Web.Services.MultifileInitArgs> OnInit { get; set; }

		[Parameter]
		public long MaxUploadSize { get; set; } = 5000000;

		protected Elvavex.Web.Services.MultifileInitArgs fileArgs;

		/// <summary>
		/// Parent settings are copied into args before the parent's OnInit sees them.
		/// </summary>
		protected Task onInit(Elvavex.Web.Services.MultifileInitArgs args)
		{
			this.fileArgs = args;

			args.ModalProgress = ModalProgress;
			args.MaxUploadSize = MaxUploadSize;

			args.Uploaded = onUploaded;

			return OnInit.InvokeAsync(args);
		}

		/// <summary>
		/// Needs onInit to have run; before that fileArgs is null and the call throws
		/// NullReferenceException.
		/// </summary>
		public Task Open()
		{
			return fileArgs.Open();
		}


		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.AddContent(0, fileManager.RenderMultifileUpload(onInit));
		}

		/// <summary>
		/// Forwards each uploaded file to the parent's OnUpload callback.
		/// </summary>
		private async Task onUploaded(IFileUploadInfo fi)
		{
			await OnUpload.InvokeAsync(fi);
		}
	}


}
