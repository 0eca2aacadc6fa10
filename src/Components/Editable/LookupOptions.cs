using Elvavex.Contents;
using System.Collections;
using System.Threading.Tasks;

namespace Elvavex.Web.Components.Editable
{
    /// <summary>
    /// Parameter of a lookup field editor: the items to choose from, their texts and values.
    /// </summary>
    public abstract class LookupOptions : IControlParam
    {
        /// <summary>
        /// An empty choice is offered.
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// Items matching search (all for an empty search).
        /// </summary>
        public abstract Task<IEnumerable> GetData(string search);

        public abstract string GetLookupText(object item);

        public abstract Task<string> GetSelectedText(object selectedValue);

        public abstract string GetValue(object item);
    }
}
