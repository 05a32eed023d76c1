/*
 * Input naming a blob id, with the store defaulting to AE.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

using Telbevex.L4.Toolbox.Core;

public sealed record LoadBlobInput(
    int BlobId,
    ToolDbTarget Target = ToolDbTarget.AE);
