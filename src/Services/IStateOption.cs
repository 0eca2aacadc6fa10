/*
 * State option with a key and a factory building the initial state from a string.
 */
using System;

namespace Elvavex.Web.Services
{
    public interface IStateOption<T>
    {
        Func<string, T> InitialState { get; set; }
        string Key { get; set; } 
    }
}
