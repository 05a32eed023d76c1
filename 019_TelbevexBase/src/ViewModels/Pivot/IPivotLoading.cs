using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.DataResults;

namespace Telbevex.Base.ViewModels.Pivot;

/// <summary>
/// Platform-side callbacks the cross-platform <see cref="PivotCore_VM"/>
/// invokes while it is building a pivot tree. Each platform instance is
/// already bound to its QueryName bundle via the
/// <c>PivotCore_VM(string queryName, IPivotLoading platformInstance, ...)</c>
/// constructor argument; the platform passes <c>this</c> when it
/// constructs the VM. Per-fetch queries are invoked with a
/// <c>tempTableRef</c> string (returned by <see cref="BuildTable"/>).
/// Use <see cref="PivotCore_VM.ColValue"/> with <see cref="PresetColumn"/>
/// to read named columns from any fetch row's argument list.
///
/// Render-side counterpart of the
/// <see cref="IActivityDetailsSelector"/> pattern.
/// </summary>
public interface IPivotLoading {

	/// <summary>
	/// Runs Proc_PivotTree_BuildTable_1 with <c>/Runtime/CreatedBy</c> +
	/// <c>/Runtime/IfScopeHasChildren</c> preset, returns the generated
	/// tempTableRef verbatim. Callers must pair every success with a
	/// matching <see cref="DropTempTable"/> call once the table is no longer
	/// needed.
	/// </summary>
	Task<string> BuildTable (PivotCore_VM core);

	/// <summary>
	/// Runs Proc_PivotTree_DropTempTable_1 with
	/// <c>/Runtime/tempTableRef</c> preset. Safe no-op when the ref is
	/// empty.
	/// </summary>
	Task DropTempTable (PivotCore_VM core, string tempTableRef);

	/// <summary>
	/// Runs Proc_PivotTree_FetchChildren_Activities_1 with
	/// <c>/Runtime/tempTableRef</c>, <c>/Runtime/MaxResults</c> preset.
	/// Returns the typed <see cref="spPivot_Activities2_Row"/> rows the
	/// core wraps into Activity nodes.
	/// </summary>
	Task<List<spPivot_Activities2_Row>> FetchChildren_Activities (
			PivotCore_VM core,
			string tempTableRef,
			int maxResults);

	/// <summary>
	/// Runs Proc_PivotTree_FetchChildren_Folders_1 with
	/// <c>/Runtime/tempTableRef</c>, <c>/Runtime/ThisLevel</c>,
	/// <c>/Runtime/IsFinalLevel</c>, <c>/Runtime/SortOnPivotTree</c>
	/// preset. Returns the typed <see cref="spPivot_Folders2_Row"/> rows the
	/// core wraps into folder nodes.
	/// </summary>
	Task<List<spPivot_Folders2_Row>> FetchChildren_Folders (
			PivotCore_VM core,
			string tempTableRef,
			int level,
			int isFinalLevel,
			int sortOnPivotTree);

}
