/*
 * Contract for a control whose data can be reloaded on request and sorted by a property, which is
 * chosen through an expression, in either direction.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.Web.Models.Admin
{
    public interface IControlInterface
    {
        /// <summary>
        /// Refresh control data.
        /// </summary>
        Task Refresh();

        Task SetSort<T>(Expression<System.Func<T, object>> property, ListSortDirection direction);
    }
}
