/*
 * Copies objects from the generated client's wire classes into the native object model, with one
 * static method per shape, and each method returns null when given null. Single objects and
 * relations are built by passing the wire type code to the native ObjFromType or RelFromType
 * factory. The method then copies the lettered fields, the id or the relation ids onto the
 * instance the factory returns, and if the factory returns null, so does the method. Composite
 * shapes call the single-object methods for their parts, and report rows are copied field by field
 * into new instances. CopySystemAtts is shared by the object methods and runs after the factory
 * call, writing into the attribute list the new instance holds.
 */
using System.Collections.Generic;
using gen = Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Translator from gateway-generated POCO shapes (<c>Telbevex.Api.ActivityExchange.Client.Generated.*</c>)
/// to native <c>Telbevex.Base.Objects.*</c> shapes the L4 engine and demos consume
/// (FIX-59). Lives in the Toolbox layer because the projection uses
/// Toolbox-only invariants — <c>Obj.ObjFromType</c> factories,
/// <c>Rel.RelFromType</c> factories, and other helpers that decide which
/// concrete class to instantiate based on the wire's <c>RtA</c> /
/// <c>TypeId</c> / etc. The Admin shim in <c>Telbevex.L4.Toolbox.Shims</c> stays
/// HTTP-only with no dependency on <c>Telbevex.Base.Objects.*</c>.
///
/// <para>Each method matches one case in the shim's deleted per-method
/// mapping (the cases were:
/// <c>Res.O/TeamById/RootById/ProjectById/CapById</c> use <see cref="Obj"/> /
/// <see cref="Team"/> / <see cref="Root"/> / <see cref="Project"/> /
/// <see cref="Cap"/>;
/// <c>AdminDbInfoById</c> uses <see cref="DbConnInfo"/>;
/// <c>Admin7RelById</c>'s <c>Res.Rel</c> case uses <see cref="Rel"/>;
/// <c>Res.Rtp</c> uses <see cref="RelProjectTeam"/>;
/// <c>Res.Rcl</c> uses <see cref="RelClientTeam"/>;
/// <c>Res.Tier1</c> (drill-down tree) uses <see cref="Tier1"/>;
/// <c>Res.CallInfo</c> uses <see cref="CallInfo"/>;
/// <c>BizRca_RecentAccessRecordList</c> uses <see cref="RecentAccess"/>;
/// <c>BizRca_ActivityStateTimeline</c> uses <see cref="TimelineRow"/>;
/// <c>Demo_GetPivotTreeReport</c> uses <see cref="PivotTreeReportRows"/>;
/// <c>Demo_GetActivityTypeReport</c> uses
/// <see cref="ActivityTypeReportRows"/>).</para>
/// </summary>
internal static class AdminConvert
{
	/// <summary>
	/// Generic-Obj projection — handles the base class shape only (A/B/C/D/E +
	/// id + systemAtts) without the per-subclass narrowing. Constructs the
	/// concrete native subclass via <c>Obj.ObjFromType(A)</c>. Returns null
	/// when the type isn't recognized or no native subclass is registered.
	/// </summary>
	public static global::Telbevex.Base.Objects.Obj Obj(gen.Telbevex_Base_Objects_Obj a)
	{
		if (a == null) return null;
		// The wire A value is the type code, and casting it to ObjTypes lets the factory choose
		// the concrete native subclass, so the result may be any subclass rather than only the
		// base Obj.
		var n = global::Telbevex.Base.Objects.Obj.ObjFromType((global::Telbevex.Base.Objects.ObjTypes)a.A);
		if (n == null) return null;
		n.B = a.B;
		n.C = a.C;
		n.D = a.D;
		n.E = a.E;
		n.id = a.Id;
		CopySystemAtts(n, a.SystemAtts);
		return n;
	}

	public static global::Telbevex.Base.Objects.Team Team(gen.Telbevex_Base_Objects_Team a)
	{
		if (a == null) return null;
		// The direct cast throws InvalidCastException if the factory returns a different subclass
		// for this code, while a null result passes the cast and is handled on the next line.
		var n = (global::Telbevex.Base.Objects.Team)global::Telbevex.Base.Objects.Obj.ObjFromType((global::Telbevex.Base.Objects.ObjTypes)a.A);
		if (n == null) return null;
		// B carries the team type and is cast to the native TeamTypes enum by number, so the wire
		// and native enums must keep the same numeric values. The same holds for the B casts in
		// Root and DbConnInfo.
		n.B = (global::Telbevex.Base.Objects.Team.TeamTypes)a.B;
		n.C = a.C;
		n.D = a.D;
		n.E = a.E;
		n.id = a.Id;
		CopySystemAtts(n, a.SystemAtts);
		return n;
	}

	public static global::Telbevex.Base.Objects.Root Root(gen.Telbevex_Base_Objects_Root a)
	{
		if (a == null) return null;
		var n = (global::Telbevex.Base.Objects.Root)global::Telbevex.Base.Objects.Obj.ObjFromType((global::Telbevex.Base.Objects.ObjTypes)a.A);
		if (n == null) return null;
		n.B = (global::Telbevex.Base.Objects.Root.RootStates)a.B;
		n.C = a.C;
		n.D = a.D;
		n.E = a.E;
		n.id = a.Id;
		CopySystemAtts(n, a.SystemAtts);
		return n;
	}

	public static global::Telbevex.Base.Objects.Project Project(gen.Telbevex_Base_Objects_Project a)
	{
		if (a == null) return null;
		var n = (global::Telbevex.Base.Objects.Project)global::Telbevex.Base.Objects.Obj.ObjFromType((global::Telbevex.Base.Objects.ObjTypes)a.A);
		if (n == null) return null;
		n.B = a.B;
		n.C = a.C;
		n.D = a.D;
		n.E = a.E;
		n.id = a.Id;
		CopySystemAtts(n, a.SystemAtts);
		// Each connection record goes through DbConnInfo, so a null or unrecognized wire record
		// leaves only that field null and the project is still returned.
		n.dbInfoActivityExchange = DbConnInfo(a.DbInfoActivityExchange);
		n.dbInfoWorld = DbConnInfo(a.DbInfoWorld);
		return n;
	}

	public static global::Telbevex.Base.Objects.DbConnInfo DbConnInfo(gen.Telbevex_Base_Objects_DbConnInfo a)
	{
		if (a == null) return null;
		var n = (global::Telbevex.Base.Objects.DbConnInfo)global::Telbevex.Base.Objects.Obj.ObjFromType((global::Telbevex.Base.Objects.ObjTypes)a.A);
		if (n == null) return null;
		n.B = (global::Telbevex.Base.Objects.DbConnInfo.Category)a.B;
		n.C = a.C;
		n.D = a.D;
		n.E = a.E;
		n.id = a.Id;
		CopySystemAtts(n, a.SystemAtts);
		return n;
	}

	private static void CopySystemAtts(global::Telbevex.Base.Objects.Obj o, ICollection<gen.Telbevex_Base_Objects_DataAtt> atts)
	{
		if (atts == null) return;
		// Indexed access is needed to pair wire entries with native ones by position, so the
		// collection is reused when it is already an IList and copied into a List otherwise.
		var list = atts as IList<gen.Telbevex_Base_Objects_DataAtt> ?? new List<gen.Telbevex_Base_Objects_DataAtt>(atts);
		for (var i = 0; i < list.Count; i++)
		{
			var wire = list[i].DataRec;
			// A wire entry without a DataRec is skipped, which leaves the native attribute at that
			// index as it was.
			if (wire == null) continue;
			var native = new global::Telbevex.Base.Objects.DataRec { dt = (global::Telbevex.Base.Objects.DataAtt.DataTypes)wire.Dt, idA = wire.IdA, idD = wire.IdD, idO = wire.IdO, v = wire.V };
			// Only positions the native list already has are written and extra wire entries are
			// dropped. For example, 3 wire attributes against 2 native ones set indices 0 and 1,
			// and index 2 is ignored.
			if (o.SystemAtts.Count > i) o.SystemAtts[i].DataRec = native;
		}
	}

	public static global::Telbevex.Base.Rel.Rel Rel(gen.Telbevex_Base_Rel_Rel a)
	{
		if (a == null) return null;
		// RtA chooses the concrete relation class through RelFromType and is also stored as rtA,
		// while rtB and rtC are copied as plain values.
		var n = global::Telbevex.Base.Rel.Rel.RelFromType((global::Telbevex.Base.Rel.RelTypes)a.RtA);
		if (n == null) return null;
		n.id = a.Id;
		n.idC = a.IdC;
		n.idP = a.IdP;
		n.rtA = (global::Telbevex.Base.Rel.RelTypes)a.RtA;
		n.rtB = a.RtB;
		n.rtC = a.RtC;
		n.Seq = a.Seq;
		return n;
	}

	public static global::Telbevex.Base.Rel.Rel_Client_Team RelClientTeam(gen.Telbevex_Base_Rel_Rel_Client_Team a)
	{
		if (a == null) return null;
		var n = (global::Telbevex.Base.Rel.Rel_Client_Team)global::Telbevex.Base.Rel.Rel.RelFromType((global::Telbevex.Base.Rel.RelTypes)a.RtA);
		if (n == null) return null;
		n.id = a.Id;
		n.idC = a.IdC;
		n.idP = a.IdP;
		n.rtA = (global::Telbevex.Base.Rel.RelTypes)a.RtA;
		n.rtB = a.RtB;
		n.rtC = a.RtC;
		n.Seq = a.Seq;
		return n;
	}

	public static global::Telbevex.Base.Rel.Rel_Project_Team RelProjectTeam(gen.Telbevex_Base_Rel_Rel_Project_Team a)
	{
		if (a == null) return null;
		var n = (global::Telbevex.Base.Rel.Rel_Project_Team)global::Telbevex.Base.Rel.Rel.RelFromType((global::Telbevex.Base.Rel.RelTypes)a.RtA);
		if (n == null) return null;
		n.id = a.Id;
		n.idC = a.IdC;
		n.idP = a.IdP;
		n.rtB = a.RtB;
		n.rtC = a.RtC;
		n.Seq = a.Seq;
		return n;
	}

	public static global::Telbevex.Base.CompositeObjects.ClientAssetProject Cap(gen.Telbevex_Base_CompositeObjects_ClientAssetProject a)
	{
		if (a == null) return null;
		var n = new global::Telbevex.Base.CompositeObjects.ClientAssetProject
		{
			// Each of the three objects and three relations is converted on its own, so a null or
			// unrecognized part leaves only that field null.
			o1 = Obj(a.O1),
		};
		n.o2 = Obj(a.O2);
		n.o3 = Obj(a.O3);
		n.rel0 = Rel(a.Rel0);
		n.rel1 = Rel(a.Rel1);
		n.rel2 = Rel(a.Rel2);
		return n;
	}

	public static global::Telbevex.Base.CompositeObjects.Tier1 Tier1(gen.Telbevex_Base_CompositeObjects_Tier1 a)
	{
		if (a == null) return null;
		return new global::Telbevex.Base.CompositeObjects.Tier1
		{
			// hasChildren is copied from the wire value rather than worked out from the converted
			// object or relation.
			o1 = Obj(a.O1),
			rel0 = Rel(a.Rel0),
			hasChildren = a.HasChildren,
		};
	}

	public static global::Telbevex.Base.TrafficRouterCallInfo CallInfo(gen.Telbevex_Base_TrafficRouterCallInfo a)
	{
		if (a == null) return null;
		// Caller goes to the constructor, and the three lists are created empty so they are never
		// null, even when the wire lists are null.
		var n = new global::Telbevex.Base.TrafficRouterCallInfo(a.Caller)
		{
			elapsed = a.Elapsed,
			exceptionEncountered = a.ExceptionEncountered,
			result_int = a.Result_int,
			result_str = a.Result_str,
			msgs = new List<string>(),
			result_ints = new List<int>(),
			timestamps = new List<global::Telbevex.Base.CompositeObjects.Tuples.Tuple2_DoubleString>(),
		};
		// Null messages and null timestamp pairs are dropped, while every integer result is kept.
		// For example, Msgs of a, null, b gives two entries.
		if (a.Msgs != null) foreach (var m in a.Msgs) if (m != null) n.msgs.Add(m);
		if (a.Result_ints != null) foreach (var v in a.Result_ints) n.result_ints.Add(v);
		if (a.Timestamps != null) foreach (var t in a.Timestamps) if (t != null) n.timestamps.Add(new global::Telbevex.Base.CompositeObjects.Tuples.Tuple2_DoubleString(t.Item1, t.Item2));
		return n;
	}

	public static global::Telbevex.Base.Business.Admin.RecentAccessRecord RecentAccess(gen.Telbevex_Base_Business_Admin_RecentAccessRecord a)
	{
		if (a == null) return null;
		return new global::Telbevex.Base.Business.Admin.RecentAccessRecord
		{
			// Each numbered string and integer field is copied to the native field with the same
			// number, with no conversion.
			s1 = a.S1, s2 = a.S2, s3 = a.S3, s4 = a.S4, s5 = a.S5,
			s6 = a.S6, s7 = a.S7, s8 = a.S8, s9 = a.S9,
			i1 = a.I1, i2 = a.I2, i3 = a.I3, i4 = a.I4, i5 = a.I5,
		};
	}

	public static global::Telbevex.Base.DataResults.ActivityStateTimelineRow TimelineRow(gen.Telbevex_Base_DataResults_ActivityStateTimelineRow a)
	{
		if (a == null) return null;
		return new global::Telbevex.Base.DataResults.ActivityStateTimelineRow
		{
			// Only the DateTime part of the wire timestamp is kept, so any offset the wire value
			// carries does not reach the row.
			SnapshotDate = a.SnapshotDate.DateTime,
			State = a.State,
			ActivityCount = a.ActivityCount,
		};
	}

	public static List<global::Telbevex.Base.DataResults.ActivityStateTimelineRow> TimelineRows(ICollection<gen.Telbevex_Base_DataResults_ActivityStateTimelineRow> a)
	{
		// Unlike the two report methods below, a null collection gives null here rather than an
		// empty list.
		if (a == null) return null;
		var n = new List<global::Telbevex.Base.DataResults.ActivityStateTimelineRow>();
		// TimelineRow maps a null element to null, so null wire rows stay as null entries and the
		// output count matches the input count.
		foreach (var w in a) n.Add(TimelineRow(w));
		return n;
	}

	public static List<global::Telbevex.Base.DataResults.PivotTreeReportRow> PivotTreeReportRows(ICollection<gen.Telbevex_Base_DataResults_PivotTreeReportRow> a)
	{
		var n = new List<global::Telbevex.Base.DataResults.PivotTreeReportRow>();
		// A null collection yields an empty list, so callers can enumerate the result without a
		// null check.
		if (a == null) return n;
		foreach (var w in a)
			n.Add(new global::Telbevex.Base.DataResults.PivotTreeReportRow
			{
				OwnerName = w.OwnerName,
				OwnerType = w.OwnerType,
				PivotTreeName = w.PivotTreeName,
			});
		return n;
	}

	public static List<global::Telbevex.Base.DataResults.ActivityTypeReportRow> ActivityTypeReportRows(ICollection<gen.Telbevex_Base_DataResults_ActivityTypeReportRow> a)
	{
		var n = new List<global::Telbevex.Base.DataResults.ActivityTypeReportRow>();
		// A null collection gives an empty list here too, following the same rule as
		// PivotTreeReportRows.
		if (a == null) return n;
		foreach (var w in a)
			n.Add(new global::Telbevex.Base.DataResults.ActivityTypeReportRow
			{
				FolderPath = w.FolderPath,
				ActivityTypeName = w.ActivityTypeName,
				Category = w.Category,
			});
		return n;
	}

}
