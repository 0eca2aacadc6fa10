namespace Elvavex.Helpers
{
    public static class IOHelper
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Writes data to a file at path, creating its folder. Without overwrite an existing file
        /// is an IOException.
        /// </summary>
        public static void SaveToFile(Stream data, string path, bool overwrite)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            using (var file = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                data.CopyTo(file);
            }
        }
    }
}
