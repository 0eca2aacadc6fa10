/*
 * Admin context exposing a factory that returns the authentication service.
 */
using Elvavex.Authentication;
using System;

namespace Elvavex.Web.Models.Admin;

public interface IAdminContext
{
    Func<IElvavexAuthService> AuthService { get; }
}
