/*
 * Empty input record for the version query; with no fields, all its instances compare equal.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;

namespace Telbevex.L4.Toolbox.Dad.Tools.Version;

public sealed record GetVersionServerDatabaseInput;
