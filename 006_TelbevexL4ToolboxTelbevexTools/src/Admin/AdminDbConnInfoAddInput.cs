/*
 * Defines a three-field input record: an integer parent project id, an integer B and a string D.
 */
#pragma warning disable CS1591

using Telbevex.Api.ActivityExchange.Client.Generated;

using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminDbConnInfoAddInput(int ParentProjId, int B, string D);
