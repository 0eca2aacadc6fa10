/*
 * Maps each web persistable service to its storage path pattern and its data file location, and
 * defers to ConfigPaths for any other service.
 */
using Elvavex.Config;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using System;
using System.Text.Json;
using static Elvavex.Config.ConfigSerializer;

namespace Elvavex.Web
{
    public class WebConfigPaths : ConfigPaths
    {
        public override string GetPath(object service)
        {
            switch(service)
            {
                // Patterns keep the {0} and {1} placeholders for the caller to fill. Theme has a
                // JSON path here but no entry in GetDataFile, so it uses the base data file.
                case FilePersistableServiceBase<Layout> _: return "{0}/Layouts/{1}/layout.json";
                case FilePersistableServiceBase<Page> _: return "{0}/Pages/{1}/page.json";
                case FilePersistableServiceBase<Theme> _: return "{0}/Themes/{1}/theme.json";
                case FilePersistableServiceBase<TemplateView> _: return "{0}/Views/{1}/view.json";
                case FilePersistableServiceBase<Config.MailConfig> _: return "{0}/Mails/{1}/mail.json";
                case FilePersistableServiceBase<Models.ReportConfig> _: return "{0}/Reports/{1}/report.json";
            }

            return base.GetPath(service);       
        }

        public override string GetDataFile(object service, string path)
        {
            // Everything before the last '/' is the folder, so "x/Pages/home/page.json" gives the
            // data file pattern "x/Pages/home/{0}.cshtml". A path with no '/' makes Substring
            // throw.
            var folder = path.Substring(0, path.LastIndexOf('/'));

            switch (service)
            {
                case FilePersistableServiceBase<Layout> _:
                case FilePersistableServiceBase<TemplateView> _:
                case FilePersistableServiceBase<Models.ReportConfig> _:
                case FilePersistableServiceBase<Config.MailConfig> _:
                case FilePersistableServiceBase<Page> _: break;
                default: return base.GetDataFile(service, path);
                    
            }

            return folder + "/{0}.cshtml";
        }
    }
}
