/*
 * Raises an event carrying a string each time an exception is reported.
 */
using System;

namespace Elvavex.Web.Services;
public interface IExceptionNotificationService
{
    event EventHandler<string> OnException;
}
