/*
 * Builds a SavedScope from the scope context's current pivot tree filter and the tree it is scoped
 * to, then runs the populator on it. When the input asks for a database write, it first creates
 * the object and copies back its system attribute rows, then writes the populated string values
 * and links the object to the tree and the folder. Each server call's fault info is checked before
 * the next call runs, and later writes depend on the id and row ids that the create step produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes
{
	/// <summary>
	/// Persists a saved scope (a snapshot of the current graph filter): Obj/CreateWithAtts →
	/// Data/GetSystemAtts (returned rows copied onto the new object's system atts) →
	/// PopulateFromCurrentState → Data/SetByRowId for each populated string att →
	/// relate under the scoped pivot tree at TypeId 68 → relate into the parent folder at TypeId 66.
	/// The database steps run only when WriteToDatabase is set.
	/// </summary>
	public sealed class CreateSavedScopeTool : IAETool<CreateSavedScopeInput, SavedScope>
	{
		public string ToolId => "ae.scopes.create-saved-scope";
		public ToolKind Kind => ToolKind.Write;
		/// <summary>
		/// Not idempotent because each write run creates a new object and new links rather than
		/// updating an existing one.
		/// </summary>
		public bool IsIdempotent => false;
		public Type[] RequiresPipelines => [typeof(AeApiPipeline)];
		public string[] Tags => ["composite", "create+link", "app-state-dependent"];
		public string BusyLabel(CreateSavedScopeInput a) => "Saving scope...";

		public async Task<AEToolResult<SavedScope>> ExecuteAsync(CreateSavedScopeInput input, ToolContext ctx, CancellationToken ct)
		{
			var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
			var scopeCtx = ctx.Services.Get<IScopeContext>();
			var populator = ctx.Services.Get<ISavedScopePopulator>();
			var api = await pipe.ApiAsync();
			// Both context values are checked before any request is sent, and a missing one throws
			// instead of returning a Failure result.
			var current = scopeCtx.CurrentPivotTreeFilter
				?? throw new InvalidOperationException("No CurrentPivotTreeFilter — cannot create a saved scope.");
			var scopedToTree = scopeCtx.ScopedToPivotTree
				?? throw new InvalidOperationException("No ScopedToPivotTree — cannot create a saved scope.");
			var scope = new SavedScope
			{
				B = current.Category,
				C = SavedScope.ScopeSource.PivotTree,
				D = scopedToTree.D
			};
			if (input.WriteToDatabase)
			{
				var create = await api.Obj_CreateWithAtts_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6, new Telbevex_L3_Operations_ObjCreateWithAttsInput
				{
					UserTelbevexId = pipe.currentUser.id,
					ObjTypeId = (int)scope.A,
					B = (int)scope.B,
					C = (int)scope.C,
					D = scope.D,
					E = scope.E,
					Atts = Array.Empty<Telbevex_L3_Operations_DataAttValue>()
				});
				// Returns on a reported fault before reading Item2, so a faulted create never
				// supplies an id.
				if (create?.Item1?.ExceptionEncountered == true)
					return AEToolResult<SavedScope>.Failure(ApiShim.ToLegacyCallInfo(create.Item1, ToolId),
						"Primitives/Obj/CreateWithAtts (SavedScope) failed: " + ApiShim.FaultDetail(create.Item1));
				// A null response or result yields 0, which the check below turns into a Failure.
				var newId = create?.Item2?.Id ?? 0;
				if (newId <= 0)
					return AEToolResult<SavedScope>.Failure(ApiShim.ToLegacyCallInfo(create?.Item1, ToolId),
						"Primitives/Obj/CreateWithAtts returned no id for the SavedScope.");
				scope.id = newId;
				var sysAttsCall = await api.Data_GetSystemAtts_GETAsync(newId, (int)scope.A, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6);
				// A fault here throws rather than returning a Failure, and the object created
				// above stays in place.
				ApiShim.ThrowIfFaulted(sysAttsCall?.Item1, "Primitives/Data/GetSystemAtts (SavedScope)");
				// Indexes the scope's own system atts by id so that returned rows can be matched
				// to them in one pass.
				var createdById = new Dictionary<int, DataAtt>(scope.SystemAtts.Count);
				foreach (var a in scope.SystemAtts)
					createdById[a.id] = a;
				var legacyReturnedAtts = ApiShim.ToLegacyDataAttsFromSystemAtts(sysAttsCall?.Item2, (int)scope.A).ToList();
				foreach (var att in legacyReturnedAtts)
				{
					// Only matched atts with a returned row get it, and unmatched returned atts
					// are dropped. Without these rows the write loop below finds no idD and writes
					// nothing.
					if (att.DataRec != null && createdById.TryGetValue(att.id, out var created))
						created.DataRec = att.DataRec;
				}
			}

			// Population runs regardless of WriteToDatabase.
			populator.PopulateFromCurrentState(scope);
			if (input.WriteToDatabase)
			{
				foreach (var att in scope.SystemAtts)
				{
					// Atts with no backing row, or with row id 0 or below, cannot be addressed by
					// SetByRowId and are skipped.
					if (att.DataRec == null || att.DataRec.idD <= 0) continue;
					// Only string-typed rows are written, and their value is sent as the raw
					// vString() text.
					if (att.DataRec.dt != DataAtt.DataTypes.String) continue;
					var w = await api.Data_SetByRowId_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6, new Telbevex_L3_Operations_DataSetByRowIdInput
					{
						UserTelbevexId = pipe.currentUser.id,
						RecId = att.DataRec.idD,
						Value = new Telbevex_L1_Objects_DataKindValue { Raw = att.DataRec.vString() }
					});
					// Stops at the first faulted write. Rows already written and the created
					// object are not rolled back.
					var fault = FailureIfFaulted(w?.Item1, "settings");
					if (fault != null)
						return fault;
				}

				// The scope is linked under the tree before the folder link, so a failure here
				// returns with no folder link made.
				var rel = await api.PrimitivesRel_Create_POSTAsync(
					pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
					new Telbevex_L3_Operations_RelCreateInput
					{
						UserTelbevexId = pipe.currentUser.id,
						ParentId = scopedToTree.id,
						ChildId = scope.id,
						RelTypeId = (int)Telbevex.Base.Rel.RelTypes.PivotTree_SavedScope, RelTypeB = 0, RelTypeC = 0, Seq = 0
					});
				var relFault = FailureIfFaulted(rel?.Item1, "pivot tree link");
				if (relFault != null)
					return relFault;

				// Also place the new row in the chosen folder (TypeId 66).
				var folderRel = await api.PrimitivesRel_Create_POSTAsync(
					pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
					new Telbevex_L3_Operations_RelCreateInput
					{
						UserTelbevexId = pipe.currentUser.id,
						ParentId = input.ParentFolderId,
						ChildId = scope.id,
						RelTypeId = (int)Telbevex.Base.Rel.RelTypes.ScopesViewFolders, RelTypeB = 0, RelTypeC = 0, Seq = 9999
					});
				var folderRelFault = FailureIfFaulted(folderRel?.Item1, "folder link");
				if (folderRelFault != null)
					return folderRelFault;
			}
			// When WriteToDatabase is false, the scope is returned populated in memory only, with
			// no server id assigned here.
			return AEToolResult<SavedScope>.Ok(scope, new TrafficRouterCallInfo(ToolId));
		}

		private AEToolResult<SavedScope> FailureIfFaulted(Telbevex_Base_TrafficRouterCallInfo ci, string what)
		{
			// A null call info counts as success, so a missing response does not stop the
			// sequence.
			if (ci?.ExceptionEncountered != true)
				return null;
			return AEToolResult<SavedScope>.Failure(ApiShim.ToLegacyCallInfo(ci, ToolId),
				"Saving the scope's " + what + " failed: " + ApiShim.TopLevelFaultMessage(ci));
		}
	}

	public sealed record GetAECopyFromTelbevexInput(int TelbevexId, string DisplayName);
}
