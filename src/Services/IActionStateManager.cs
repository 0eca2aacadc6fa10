/*
 * Obsolete, compile-blocked state manager that adds an async action call on its state.
 */
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    [Obsolete("Not designet properly now", true)]
    public interface IActionStateManager<T>  : IStateManager_old<T>
    {
        Task DoActionAsync(object action);
    }
}
