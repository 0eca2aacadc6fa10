#nullable enable
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Elvavex.Web.Testing;

/// <summary>
/// Slouží pro, v testech, interní přístup do controlleru
/// </summary>
public class HttpContextAccessor : IHttpContextAccessor
{
    /// <summary>
    /// Http Context
    /// </summary>
    public HttpContext? HttpContext { get; set; }
}
