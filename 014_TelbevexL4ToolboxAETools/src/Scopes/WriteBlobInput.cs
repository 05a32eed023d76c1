/*
 * Declares the input for writing a file addition, with the database target defaulting to AE.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

public sealed record WriteBlobInput(Telbevex.Base.Business.FileAddition File, ToolDbTarget Target = ToolDbTarget.AE);
