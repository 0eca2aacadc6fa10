using System.IO;
using Elvavex.Enums;

namespace Elvavex.Environments
{
    /// <summary>
    /// The environment of tests: everything under one root folder (wwwroot, Cms_Data, App_Data).
    /// The web layer skips identity, the file provider and Razor setup for it.
    /// </summary>
    public class TestingEnvironment : WebEnvironment
    {
        public TestingEnvironment(string rootPath)
            : base(rootPath, Path.Combine(rootPath, "wwwroot"), Path.Combine(rootPath, "Cms_Data"), EnvironmentType.Testing, true)
        {
        }
    }
}
