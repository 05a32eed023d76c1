using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;

/// <summary>Input for looking up a user's Rel with a parent.</summary>
public sealed record GetUserRelWithParentInput(ObjTypes ParentA, int ParentId, int UserTelbevexId);
