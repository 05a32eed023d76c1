using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Base.Kedge;

/// <summary>
/// Supplies the object references for the given ids.
/// </summary>
public delegate Task<IReadOnlyList<KedgeObjRef>> ObjsReader(IReadOnlyList<int> ids, CancellationToken ct);

/// <summary>Reads the parent edges of the given child ids.</summary>
public delegate Task<IReadOnlyList<(int ChildId, int ParentId)>> ParentEdgesReader(IReadOnlyList<int> childIds, CancellationToken ct);
