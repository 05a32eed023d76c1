/*
 * Exposes a saved pivot report's settings on top of Obj. The base integer slots B and C are read
 * and written as the OutputDestination and SpecialConditions enums, and GetWindowIcon picks an
 * icon from that pair. Named text and numeric settings are stored in a lazily built SystemAtts
 * list, and each property reaches its entry by casting a SysAttIdx member to a list index. Because
 * the properties rely only on that index, the order of SysAttIdx and the order of entries added in
 * SystemAtts must stay the same.
 */
using Telbevex.Base.ViewModels.Pivot;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Telbevex.Base.Objects.PivotTree {
	/// <summary>
	/// A saved PivotTree report You will see SavedReports in the Library's Pivot folder. They describe
	/// a report configuration (rendering controls, filter, etc.). Model-reported
	/// reports are NOT stored here (you will see them in folders, which reflect the models themselves).
	/// </summary>
	public class SavedReport : Obj {
		/// <summary>
		/// Stored as a plain int through B, so each member's value is its declaration position;
		/// inserting a member anywhere but the end would change what existing stored values read
		/// back as.
		/// </summary>
		public enum OutputDestination {
			Undefined,
			Spreadsheet,
			Dashboard,
			Timeline
		}

		/// <summary>
		/// Stored as an int through C, so only appending new members keeps stored values stable.
		/// GetWindowIcon reads it only when the destination is Dashboard.
		/// </summary>
		public enum SpecialConditions {
			None,
			TeamBreakdown,
			StatusOverview,
			ProgressBreakdown,
			Schedule,
			Alerts,
			ActivityStateTimeline
		}

		/// <summary>
		/// For ephemeral, non-persisted scoping. Not saved to disk.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public Telbevex.Base.ViewModels.Pivot.PivotNode_VM OutputScopedNode { get; set; }

		public bool KeepTempTableWhenWeInit { get; set; }

		public override AppIcon GetIcon() {
			return AppIcon.SavedReport;
		}

		/// <summary>
		/// Dashboard reports get an icon based on C, while Spreadsheet and Timeline ignore C. For
		/// example, Dashboard with Alerts gives ReportAlerts, and Timeline with Alerts gives
		/// ReportTimeline. Dashboard with None or ActivityStateTimeline, and Undefined or any
		/// unlisted destination, all fall back to ReportDefault.
		/// </summary>
		public AppIcon GetWindowIcon() {
			switch(B) {
				case OutputDestination.Dashboard:
					switch(C) {
						case SpecialConditions.TeamBreakdown: return AppIcon.ReportTeamBreakdown;
						case SpecialConditions.StatusOverview: return AppIcon.ReportStatusOverview;
						case SpecialConditions.ProgressBreakdown: return AppIcon.ReportProgress;
						case SpecialConditions.Schedule: return AppIcon.ReportSchedule;
						case SpecialConditions.Alerts: return AppIcon.ReportAlerts;
						default: return AppIcon.ReportDefault;
					}
				case OutputDestination.Spreadsheet: return AppIcon.ReportSpreadsheet;
				case OutputDestination.Timeline: return AppIcon.ReportTimeline;
				default: return AppIcon.ReportDefault;
			}
		}
		
		/// <summary>
		/// Returns the fixed ObjTypes.PivotTreeSavedReport, whose int value SystemAtts writes into
		/// every entry it builds.
		/// </summary>
		public override ObjTypes A {
			get => ObjTypes.PivotTreeSavedReport;
		}

		/// <summary>
		/// Each member's position is the index of its entry in SystemAtts, so reordering or
		/// inserting here without the matching change there makes properties read and write the
		/// wrong entry.
		/// </summary>
		public enum SysAttIdx {
			Param1,
			Param2,
			Param3,
			LongDescription,
			SSAttribs,
			SSWidths,
			Title1,
			Title2,
			Title3,
			Title4,
			IntegerOptions,
			PageWidthMM,
			PageHeightMM,
			PageMarginsMM,
			PageScale
		}

		/// <summary>
		/// Hides the base int with a typed view; an int that matches no member still casts without
		/// error and takes the default branch in GetWindowIcon.
		/// </summary>
		public new virtual OutputDestination B {
			get => (OutputDestination)base.B;
			set => base.B = (int)value;
		}
		
		/// <summary>
		/// Same typed view over the base C slot; unmatched ints cast through unchanged.
		/// </summary>
		public new virtual SpecialConditions C {
			get => (SpecialConditions)base.C;
			set => base.C = (int)value;
		}

		/// <summary>
		/// Both serializers' ignore attributes keep this property out of JSON; its value is held
		/// only in the SystemAtts entry. The same pattern repeats for every property down to
		/// PageScale.
		/// </summary>
		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Param1 {
			// The getter returns null when the entry has no DataRec yet. The setter calls
			// EnsureDataRec first so that the following DataRec.v assignment has a record to write
			// into.
			get => SystemAtts[(int)SysAttIdx.Param1].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Param1); SystemAtts[(int)SysAttIdx.Param1].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Param2 {
			get => SystemAtts[(int)SysAttIdx.Param2].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Param2); SystemAtts[(int)SysAttIdx.Param2].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Param3 {
			get => SystemAtts[(int)SysAttIdx.Param3].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Param3); SystemAtts[(int)SysAttIdx.Param3].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string LongDescription {
			get => SystemAtts[(int)SysAttIdx.LongDescription].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.LongDescription); SystemAtts[(int)SysAttIdx.LongDescription].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string SSAttribs {
			get => SystemAtts[(int)SysAttIdx.SSAttribs].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.SSAttribs); SystemAtts[(int)SysAttIdx.SSAttribs].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string SSWidths {
			get => SystemAtts[(int)SysAttIdx.SSWidths].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.SSWidths); SystemAtts[(int)SysAttIdx.SSWidths].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Title1 {
			get => SystemAtts[(int)SysAttIdx.Title1].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Title1); SystemAtts[(int)SysAttIdx.Title1].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Title2 {
			get => SystemAtts[(int)SysAttIdx.Title2].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Title2); SystemAtts[(int)SysAttIdx.Title2].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Title3 {
			get => SystemAtts[(int)SysAttIdx.Title3].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Title3); SystemAtts[(int)SysAttIdx.Title3].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public string Title4 {
			get => SystemAtts[(int)SysAttIdx.Title4].DataRec?.vString();
			set { EnsureDataRec((int)SysAttIdx.Title4); SystemAtts[(int)SysAttIdx.Title4].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double? IntegerOptions {
			// Numeric settings read through vDouble, so they come back as double? and are null
			// until first set.
			get => SystemAtts[(int)SysAttIdx.IntegerOptions].DataRec?.vDouble();
			set { EnsureDataRec((int)SysAttIdx.IntegerOptions); SystemAtts[(int)SysAttIdx.IntegerOptions].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double? PageWidthMM {
			get => SystemAtts[(int)SysAttIdx.PageWidthMM].DataRec?.vDouble();
			set { EnsureDataRec((int)SysAttIdx.PageWidthMM); SystemAtts[(int)SysAttIdx.PageWidthMM].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double? PageHeightMM {
			get => SystemAtts[(int)SysAttIdx.PageHeightMM].DataRec?.vDouble();
			set { EnsureDataRec((int)SysAttIdx.PageHeightMM); SystemAtts[(int)SysAttIdx.PageHeightMM].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double? PageMarginsMM {
			get => SystemAtts[(int)SysAttIdx.PageMarginsMM].DataRec?.vDouble();
			set { EnsureDataRec((int)SysAttIdx.PageMarginsMM); SystemAtts[(int)SysAttIdx.PageMarginsMM].DataRec.v = value; }
		}

		[JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public double? PageScale {
			get => SystemAtts[(int)SysAttIdx.PageScale].DataRec?.vDouble();
			set { EnsureDataRec((int)SysAttIdx.PageScale); SystemAtts[(int)SysAttIdx.PageScale].DataRec.v = value; }
		}

		/// <summary>
		/// Built on the first get and cached in _SystemAtts, so every later call and every property
		/// works on the same list and the same DataRec objects.
		/// </summary>
		public override List<DataAtt> SystemAtts {
			get {
				if(_SystemAtts == null) {
					_SystemAtts = new List<DataAtt>();
					// Entries are added in SysAttIdx order, one per member, each with its own
					// fixed id and a name matching the member. The first ten are String entries
					// backing the string properties.
					_SystemAtts.Add(new DataAtt() { id = 1541, B = (int)A, C = DataAtt.DataTypes.String, D = "Param1", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1542, B = (int)A, C = DataAtt.DataTypes.String, D = "Param2", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1543, B = (int)A, C = DataAtt.DataTypes.String, D = "Param3", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1544, B = (int)A, C = DataAtt.DataTypes.String, D = "LongDescription", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1545, B = (int)A, C = DataAtt.DataTypes.String, D = "SSAttribs", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1546, B = (int)A, C = DataAtt.DataTypes.String, D = "SSWidths", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1547, B = (int)A, C = DataAtt.DataTypes.String, D = "Title1", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1548, B = (int)A, C = DataAtt.DataTypes.String, D = "Title2", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1549, B = (int)A, C = DataAtt.DataTypes.String, D = "Title3", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1550, B = (int)A, C = DataAtt.DataTypes.String, D = "Title4", E = DataAtt.Category.System });
					// From here the five entries are Numeric, matching the double? properties that
					// read them through vDouble.
					_SystemAtts.Add(new DataAtt() { id = 1551, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "IntegerOptions", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1552, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "PageWidthMM", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1553, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "PageHeightMM", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1554, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "PageMarginsMM", E = DataAtt.Category.System });
					_SystemAtts.Add(new DataAtt() { id = 1555, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "PageScale", E = DataAtt.Category.System });
				}
				return _SystemAtts;
			}
		}
	}
}
