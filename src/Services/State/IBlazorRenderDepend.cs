/*
 * Hook called after each render, with a first-render flag and optional key.
 */
using System.Threading.Tasks;

namespace Elvavex.Web.Services.State;

public interface IBlazorRenderDepend
{
    Task AfterRenderAsync(bool firstRender, string key = null);  
}
