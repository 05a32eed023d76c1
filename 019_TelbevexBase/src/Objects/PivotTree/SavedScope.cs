using System.Collections.Generic;

namespace Telbevex.Base.Objects.PivotTree {
	/// <summary>
	/// A saved selection of activities (a scope). B is the filter category, C where the selection
	/// came from, D its name. The selection itself sits in SystemAtts at the fixed positions of
	/// SysAttIdx, which PivotTreeFilter.PopulateFromSavedScope and the desktop read by number.
	/// </summary>
	public class SavedScope : Obj {
		/// <summary>
		/// Stored as an int through C. Callers that use another name for one of these kinds map to
		/// it: PivotTreeView, Set and SelectedLines are PivotTree; Search, SearchQuery and QueryView are
		/// SavedSearch; ManuallySelectedIds, handPickedList and
		/// Activities_LegacyDeprecated are ActivityIds; HistoricalEvents is UserDrivenEvents;
		/// CustomSelectionCriteria is CurrentFilter.
		/// </summary>
		public enum ScopeSource {
			Undefined,
			PivotTree,
			SavedSearch,
			ActivityIds,
			UserDrivenEvents,
			WorkHistory,
			FlaggedActivities,
			Assets,
			AllTeams,
			CurrentFilter
		}

		/// <summary>
		/// Each member's value is the position in SystemAtts; the order must match the Add calls
		/// below.
		/// </summary>
		public enum SysAttIdx {
			ParentWhere,
			GroupBy,
			WorkTimeActivityRelId,
			PivotTreeName,
			ScopedToNodes,
			Activity_States,
			Param1,
			Param2,
			Param3,
			WithinNode,
			SelectedNodes,
			PivotTree_Id,
			aStateCount,
			aStateCountQueried,
			ValidatorFindings,
			LastUsedTicks,
			Description
		}

		/// <summary>
		/// Position of the spreadsheet's selected attribute string in a SavedReport's SystemAtts
		/// (its SSAttribs slot), read when a sheet opens from a saved report.
		/// </summary>
		public const int ssa_index_selectedAttributeString = (int)SavedReport.SysAttIdx.SSAttribs;

		public override ObjTypes A {
			get => ObjTypes.PivotTreeSavedScope;
		}

		public new virtual PivotTreeFilter.Categories B {
			get => (PivotTreeFilter.Categories)base.B;
			set => base.B = (int)value;
		}

		public new virtual ScopeSource C {
			get => (ScopeSource)base.C;
			set => base.C = (int)value;
		}

		public override AppIcon GetIcon() {
			return AppIcon.SavedScope;
		}

		/// <summary>
		/// The visible activity states kept as a comma-separated list, e.g. "3,,5," gives [3, 5].
		/// Empty and non-numeric entries are skipped; no record gives an empty list.
		/// </summary>
		public List<int> GetSavedScopeVisibleActivityStatesAsList() {
			var states = new List<int>();
			string raw = SystemAtts[(int)SysAttIdx.Activity_States].DataRec?.vString();
			if(string.IsNullOrEmpty(raw)) return states;
			foreach(string part in raw.Split(',')) {
				if(int.TryParse(part.Trim(), out int state)) states.Add(state);
			}
			return states;
		}

		public override List<DataAtt> SystemAtts {
			get {
				// Built once and cached. Ids 1476 (findings) and 1477 (last used) are the ones
				// ConfigAlert and SavedScopeLastUsed write by id.
				if(_SystemAtts == null) {
					_SystemAtts = new List<DataAtt>();
					_SystemAtts.Add(new DataAtt() { id = 1461, B = (int)A, C = DataAtt.DataTypes.String, D = "ParentWhere", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1462, B = (int)A, C = DataAtt.DataTypes.String, D = "GroupBy", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1463, B = (int)A, C = DataAtt.DataTypes.String, D = "WorkTimeActivityRelId", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1464, B = (int)A, C = DataAtt.DataTypes.String, D = "PivotTreeName", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1465, B = (int)A, C = DataAtt.DataTypes.String, D = "ScopedToNodes", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1466, B = (int)A, C = DataAtt.DataTypes.String, D = "Activity States", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1467, B = (int)A, C = DataAtt.DataTypes.String, D = "Param1", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1468, B = (int)A, C = DataAtt.DataTypes.String, D = "Param2", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1469, B = (int)A, C = DataAtt.DataTypes.String, D = "Param3", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1470, B = (int)A, C = DataAtt.DataTypes.String, D = "WithinNode", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1471, B = (int)A, C = DataAtt.DataTypes.String, D = "SelectedNodes", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1472, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "PivotTree_Id", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1473, B = (int)A, C = DataAtt.DataTypes.String, D = "aStateCount", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1474, B = (int)A, C = DataAtt.DataTypes.String, D = "aStateCountQueried", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1476, B = (int)A, C = DataAtt.DataTypes.String, D = "ValidatorFindings", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1477, B = (int)A, C = DataAtt.DataTypes.String, D = "LastUsedTicks", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1475, B = (int)A, C = DataAtt.DataTypes.String, D = "Description", E = DataAtt.Category.System });
				}
				return _SystemAtts;
			}
		}
	}
}
