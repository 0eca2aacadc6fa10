/*
 * Uploaded file described by name, type, size and last modification time, whose content can be
 * written to a stream or read through one.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public interface IFileUploadInfo
{
    DateTime LastModified { get; }
    string Name { get; }
    long Size { get; }

    string Type { get; }

    Task WriteToStreamAsync(Stream stream);

    Stream OpenReadStream(long maxUploadSize = 5000000L);
}
