using Xunit;
using Elvavex.Services;
using Elvavex.Contents.Testing;
using Elvavex.Environments;
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Web.Models;
namespace Elvavex.Web.Tests;
