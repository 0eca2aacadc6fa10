namespace Elvavex.Services
{
    /// <summary>
    /// Files addressed by virtual path ("/files/…" under the web root, "/Cms_Data/…").
    /// </summary>
    public class FileService
    {
        public virtual bool FileExist(string url)
        {
            return File.Exists(MapVirtualPath(url));
        }

        public string MapVirtualPath(string url)
        {
            return Environment.Current.MapVirtualPath(url);
        }

        public FileInfo GetInfo(string url)
        {
            return new FileInfo(MapVirtualPath(url));
        }
    }
}
