/*
 * Carries a state key and its new value; SessionStorageStateManager publishes one on the scoped
 * event bus after each state change.
 */
using Elvavex.Contents;
using Elvavex.Helpers;

using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Caching.Memory;

using System.Linq.Expressions;

namespace Elvavex.Web.EventBus;

public class StateChangeEvent<T>
{
    public string Key { get; set; }
    public T Value { get; set; }
}
