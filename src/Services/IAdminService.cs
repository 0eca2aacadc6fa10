using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{

    /// <summary>
    /// Base admin functionality singleton, one instance per site.
    /// </summary>
    public interface IAdminService
    {
        /// <summary>
        /// RenderIcon takes an object so each implementation decides what icon values it accepts.
        /// </summary>
        public RenderFragment RenderIcon(object iconName);
        public Func<RenderFragment> LayoutButtons { get; set; }
        public Func<Task> LayoutChangeRequest { get; set; }
    }
    
}
