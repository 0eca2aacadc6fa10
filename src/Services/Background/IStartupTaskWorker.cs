/*
 * A task worker that also has a key and a time interval.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Concurrent;

namespace Elvavex.Web.Services.Background;

public interface IStartupTaskWorker : ITaskWorker
{
    TimeSpan Interval { get; }
    string Key { get; }
}
