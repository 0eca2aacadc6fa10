/*
 * Content record for a language whose Code is just an unmapped alias of UUID, so the code is
 * stored only as the UUID. It uses schema "Language", repository "base" and priority 2.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elvavex.Web.Models
{
    public class Language : ContentBase
    {
        [NotMapped]
        public virtual string Code { get => UUID; set => UUID = value; }
        public override int Priority => 2;

        public Language() : base("Language")
        {
            Repository = "base";
        }

        public virtual string LanguageName { get; set; }
    }
}
