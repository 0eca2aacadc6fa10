using Elvavex.Contents;
using System;
using System.Linq.Expressions;

namespace Elvavex.Web.Config
{
    /// <summary>
    /// A searched column (a string property of the content).
    /// </summary>
    public class SearchColumn<T> where T : ContentBase
    {
        public Expression<Func<T, object>> Expression { get; set; }
    }
}
