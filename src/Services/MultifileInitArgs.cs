/*
 * Upload settings: modal progress on by default, a size limit of 5000000, an allowed extension
 * list, and callbacks for opening and for upload info.
 */
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public class MultifileInitArgs
    {
        public bool ModalProgress { get; set; } = true;

        public Func<Task> Open { get; set; }

        public long MaxUploadSize { get; set; } = 5000000;

        public string[] AllowedExtensions { get; set; } = new string[] { ".doc", ".docx", ".xls", ".xlsx", ".pdf", ".zip", ".jpg", ".jpeg", ".png", ".txt" };

        public Func<IFileUploadInfo, Task> Uploaded { get; set; }
    }
}
