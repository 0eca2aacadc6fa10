/*
 * Renders a file manager that reports the selected file, and a multi-file upload set up through an
 * async init callback.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public interface IFileManagerService
    {
        RenderFragment RenderManager(Func<string, Task> onFileSelect);

        RenderFragment RenderMultifileUpload(Func<MultifileInitArgs, Task> init);
    }
}
