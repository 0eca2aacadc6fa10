/*
 * Provides the web layer's file manager with two renderings. The first is a clickable list of
 * every file under the web root's /files folder, reporting the URL of a clicked file to
 * onFileSelect. The second hosts UploadInput, which first lets the host fill a MultifileInitArgs
 * through init. It then checks each chosen file against that object's extensions and size limit
 * and passes accepted files, wrapped as UploadInfo, to its Uploaded callback. Names of refused
 * files are listed under the input.
 */
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Example
{
    /// <summary>
    /// The host's file manager: a plain multiple-file input for uploads, and the web root's /files as a list.
    /// </summary>
    public class ExampleFileManager : IFileManagerService
    {
        public RenderFragment RenderManager(Func<string, Task> onFileSelect)
        {
            // The folder is resolved once, when the fragment is created, while the files are
            // listed anew on every render.
            var root = Elvavex.Environment.Current.MapVirtualPath("/files");
            return builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "file-manager");
                // Includes subfolders. Directory.GetFiles throws when the folder does not exist.
                foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    // Example: root/img/a.png gives /files/img/a.png, with Windows backslashes
                    // turned into slashes.
                    var url = "/files/" + Path.GetRelativePath(root, file).Replace('\\', '/');
                    builder.OpenElement(2, "button");
                    // Every button shares sequence number 2, so the URL key lets the renderer
                    // match buttons by file rather than by position when files are added or
                    // removed.
                    builder.SetKey(url);
                    builder.AddAttribute(3, "type", "button");
                    // Each closure captures its own url, because foreach declares a fresh variable
                    // on each pass.
                    builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => onFileSelect(url)));
                    builder.AddContent(5, url);
                    builder.CloseElement();
                }
                builder.CloseElement();
            };
        }

        public RenderFragment RenderMultifileUpload(Func<MultifileInitArgs, Task> init)
        {
            return builder =>
            {
                builder.OpenComponent<UploadInput>(0);
                builder.AddAttribute(1, nameof(UploadInput.Init), init);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// The file input: hands its args to init once, then passes each chosen file the args allow to Uploaded.
        /// </summary>
        private class UploadInput : ComponentBase
        {
            [Parameter]
            public Func<MultifileInitArgs, Task> Init { get; set; }

            /// <summary>
            /// Created with the component and filled in by Init; upload and the render both read
            /// this same instance.
            /// </summary>
            private readonly MultifileInitArgs args = new MultifileInitArgs();

            private readonly List<string> refused = new List<string>();

            protected override Task OnInitializedAsync()
            {
                // If Init finishes asynchronously, Blazor renders once before it completes and
                // again afterwards, so the accept list can change between the two renders.
                return Init(args);
            }

            private async Task upload(InputFileChangeEventArgs e)
            {
                // Refusals apply to the current selection only; each new choice clears the
                // previous list.
                refused.Clear();
                // Passing FileCount as the maximum means GetMultipleFiles never rejects a
                // selection for its number of files.
                foreach (var file in e.GetMultipleFiles(e.FileCount))
                {
                    // Path.GetExtension keeps the dot, so entries in AllowedExtensions must look
                    // like ".jpg"; the comparison ignores case. A file of exactly MaxUploadSize
                    // bytes is accepted. Accepted files are uploaded one after another.
                    if (!args.AllowedExtensions.Contains(Path.GetExtension(file.Name), StringComparer.OrdinalIgnoreCase) || file.Size > args.MaxUploadSize)
                        refused.Add(file.Name);
                    else
                        await args.Uploaded(new UploadInfo(file, args.MaxUploadSize));
                }
            }

            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                builder.OpenComponent<InputFile>(0);
                builder.AddAttribute(1, "multiple", true);
                // The same extensions, joined by commas, tell the browser's picker what to offer
                // first. upload checks them again regardless.
                builder.AddAttribute(2, "accept", string.Join(",", args.AllowedExtensions));
                builder.AddAttribute(3, nameof(InputFile.OnChange), EventCallback.Factory.Create<InputFileChangeEventArgs>(this, upload));
                builder.CloseComponent();
                // After the change handler finishes, Blazor renders again, which shows this
                // selection's refusals as one paragraph each.
                foreach (var name in refused)
                {
                    builder.OpenElement(4, "p");
                    builder.AddAttribute(5, "class", "upload-refused");
                    builder.AddContent(6, name + ": není povoleno");
                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// A browser file as the web layer's upload info.
        /// </summary>
        private class UploadInfo : IFileUploadInfo
        {
            private readonly IBrowserFile file;
            private readonly long maxUploadSize;

            public UploadInfo(IBrowserFile file, long maxUploadSize)
            {
                this.file = file;
                this.maxUploadSize = maxUploadSize;
            }

            /// <summary>
            /// LastModified is converted to the local time of the machine running this code.
            /// </summary>
            public DateTime LastModified => file.LastModified.LocalDateTime;

            public string Name => file.Name;

            public long Size => file.Size;

            public string Type => file.ContentType;

            /// <summary>
            /// Uses the caller's limit, which defaults to 5,000,000 bytes, rather than the limit
            /// given at construction. IBrowserFile throws when the file is larger than the limit.
            /// </summary>
            public Stream OpenReadStream(long maxUploadSize = 5000000L)
            {
                return file.OpenReadStream(maxUploadSize);
            }

            public async Task WriteToStreamAsync(Stream stream)
            {
                // Reads with the construction limit, which upload has already checked the file's
                // size against. The read stream is disposed after copying, while the target stream
                // stays open for the caller.
                using (var read = file.OpenReadStream(maxUploadSize))
                    await read.CopyToAsync(stream);
            }
        }
    }
}
