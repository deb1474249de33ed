/*
 * Declares the Dependency class, which has no members, in the core namespace.
 */
using Analysis.Interface;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Scrutor;
using Serilog;
using Serilog.Events;
using Splat;
using Splat.Microsoft.Extensions.DependencyInjection;

namespace Analysis.Common.Core;

public class Dependency
{

}
