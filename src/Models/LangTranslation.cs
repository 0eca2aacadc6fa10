/*
 * Content record holding one translated value. It is identified by the language, the object's UUID
 * and name, and the property name. Records use the schema name "LangTranslation", the "base"
 * repository by default, and priority 2.
 */
using Elvavex.Contents;
using Elvavex.Persistency;

namespace Elvavex.Web.Models
{
    public class LangTranslation : ContentBase
    {
        public override int Priority => 2;

        public LangTranslation() : base("LangTranslation")
        {
            Repository = "base";
        }

        public virtual string LanguageUUID { get; set; }
        public virtual string ObjectUUID { get; set; }
        public virtual string ObjectName { get; set; }
        public virtual string PropertyName { get; set; }
        public virtual string Value { get; set; }
    }
}
