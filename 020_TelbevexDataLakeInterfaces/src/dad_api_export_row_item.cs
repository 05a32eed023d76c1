/*
 * Exports one activity's data to a DAD API table through a ToolDispatcher. Attribute values are
 * split into batched rows, inserted, optionally processed as an import, and the import results are
 * added to the Errors and Results text. When no attributes are exported but DoCreations is set, a
 * single row with no columns is inserted and processed instead. A successful import with no prior
 * xo_id stores the returned object id and relates the activity to it.
 * DoApiExport_AddAttachmentsAsync then uses xo_id as the parent for the activity's event files.
 * Every tool call goes through EnsureOk, which turns a failed result into an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dad;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Writes;
using Telbevex.Base.External;

namespace Telbevex.DataLakeInterfaces;

public class dad_api_export_row_item
{
	/// <summary>
	/// Attribute id and value pairs. Each pair becomes two entries in the exported column string:
	/// "id:&lt;id&gt;" and the value, with a null value sent as "".
	/// </summary>
	public List<Tuple2_IntString> attribs_id_value { get; set; }
	public ActivityInstance activity { get; set; }

	public string match_new_tag_value { get; set; } = "";
	public int rs_id { get; set; }
	/// <summary>
	/// Id of the DAD object, where 0 means none yet. Only while it is 0 can a successful import set
	/// it and link the activity, and attachments are referenced under it.
	/// </summary>
	public int xo_id { get; set; }
	public string xo_tag { get; set; }
	public const int MaxAttribsAllowed = 100;
	public int proj_id { get; set; }
	public int user_id { get; set; }
	public int teamAE_id { get; set; }
	public string match_type { get; set; }
	public string match_value { get; set; }
	/// <summary>
	/// Holds the uid of every row this instance inserts. It is created once and never cleared, so a
	/// later call also hands earlier uids to ProcessImport.
	/// </summary>
	public List<int> dad_uids { get; private set; }
	public bool DoCreations { get; set; }
	public bool DoAttribExport { get; set; }
	/// <summary>
	/// Errors and Results start null and grow as newline-separated messages from import results and
	/// attachment export.
	/// </summary>
	public string Errors { get; set; }
	public string Results { get; set; }
	public string rootDir { get; set; } = string.Empty;

	/// <summary>
	/// Splits the attributes into rows of at most 100, each row carrying the same project, user,
	/// activity, layer, hierarchy and match data. For example, 250 attributes give rows with
	/// columns_for_insert 100, 100 and 50. Null or empty input returns an empty list.
	/// </summary>
	public static List<ExportToApiRow> GetBaseDataExportRows(
		int proj_id, int untrusted_user_id, int activity_id,
		List<Tuple2_IntString> attribs_id_value, string match_tag, string match_value, string match_type, string layerName, string ComponentLocationFolderHierarchy, string ComponentTypeFolderHierarchy)
	{
		var rows = new List<ExportToApiRow>();
		if (attribs_id_value == null || attribs_id_value.Count == 0)
			return rows;

		int col_count = 0;
		string col_vals = "";
		var pairs = new List<string>();

		for (int i = 0; i <= attribs_id_value.Count - 1; i++)
		{
			pairs.Add($"id:{attribs_id_value[i].Item1}");
			pairs.Add(attribs_id_value[i].Item2 ?? "");
			// 200 entries means 100 attributes, so each full batch is flushed as one row and the
			// list is cleared.
			if (pairs.Count < 200)
				continue;

			col_count = pairs.Count / 2;
			col_vals = string.Join(TelbevexConstants.Delim1, pairs);
			rows.Add(new ExportToApiRow
			{
				proj_id = proj_id,
				teamTelbevex_id = 0,
				untrusted_user_id = untrusted_user_id,
				columns_for_insert = col_count,
				external_to_dad_id = activity_id,
				column_values = col_vals,
				layerName = layerName,
				locationHierarchy = ComponentLocationFolderHierarchy,
				typeHierarchy = ComponentTypeFolderHierarchy,
				tagName = match_tag,
				match_type = match_type,
				match_value = match_value,
			});
			pairs.Clear();
		}

		// An exact multiple of 100 attributes leaves pairs empty here, so no empty trailing row is
		// added.
		if (pairs.Count <= 0)
			return rows;

		col_count = pairs.Count / 2;
		col_vals = string.Join(TelbevexConstants.Delim1, pairs);
		rows.Add(new ExportToApiRow
		{
			proj_id = proj_id,
			teamTelbevex_id = 0,
			untrusted_user_id = untrusted_user_id,
			columns_for_insert = col_count,
			external_to_dad_id = activity_id,
			column_values = col_vals,
			layerName = layerName,
			locationHierarchy = ComponentLocationFolderHierarchy,
			typeHierarchy = ComponentTypeFolderHierarchy,
			tagName = match_tag,
			match_type = match_type,
			match_value = match_value,
		});
		pairs.Clear();
		return rows;
	}

	/// <summary>
	/// Chooses between two paths. The attribute path is taken when DoAttribExport is set and
	/// attributes exist, and it processes the import only if processAndReturnImportResults is true.
	/// Otherwise the creation path runs if DoCreations is set. With neither flag set, nothing is
	/// written.
	/// </summary>
	public async Task DoApiExport_InsertIntoApiTableAsync(ToolDispatcher tools, bool processAndReturnImportResults, XObj layer, string ComponentLocationFolderHierarchy, string ComponentTypeFolderHierarchy)
	{
		// Without an activity, rows carry 0 as external_to_dad_id.
		int activityId = activity?.id ?? 0;
		string layerName = layer.D;

		List<ExportToApiRow> rows = new List<ExportToApiRow>();

		if (dad_uids == null)
			dad_uids = new List<int>();

		if (DoAttribExport && attribs_id_value != null && attribs_id_value.Count > 0)
		{
			rows = GetBaseDataExportRows(proj_id, user_id, activityId, attribs_id_value, match_new_tag_value, match_value, match_type, layer.D,
				ComponentLocationFolderHierarchy, ComponentTypeFolderHierarchy);

			foreach (var row in rows)
			{
				int dadUid;
				try
				{
					dadUid = await InsertRowViaTool(tools, row);
				}
				catch (Exception ex)
				{
					// The wrapped exception keeps the tool error as its inner exception and names
					// the tag. Uids of rows inserted before the failure stay in dad_uids.
					throw new Exception("Error processing row '" + match_new_tag_value + "'. " + ex.Message, ex);
				}
				dad_uids.Add(dadUid);
			}

			if (processAndReturnImportResults)
			{
				var results = await ProcessImportViaTool(tools, dad_uids);
				await DoApiExport_UpdateRowsFromResultsAsync(tools, results);
			}

			return;
		}

		if (!DoCreations)
			return;

		// A creation row carries no columns, only the tag, layer, hierarchies and match criteria.
		var createRow = new ExportToApiRow
		{
			proj_id = proj_id,
			teamTelbevex_id = 0,
			untrusted_user_id = user_id,
			columns_for_insert = 0,
			external_to_dad_id = activityId,
			column_values = "",
			tagName = match_new_tag_value,
			layerName = layerName,
			locationHierarchy = ComponentLocationFolderHierarchy,
			typeHierarchy = ComponentTypeFolderHierarchy,
			match_type = match_type,
			match_value = match_value,
		};

		int dadCreateUid;
		try
		{
			dadCreateUid = await InsertRowViaTool(tools, createRow);
		}
		catch (Exception ex)
		{
			throw new Exception("Error processing row '" + match_new_tag_value + "'. " + ex.Message, ex);
		}

		dad_uids.Add(dadCreateUid);
		// Unlike the attribute path, the creation path always processes the import.
		var createResults = await ProcessImportViaTool(tools, dad_uids);
		await DoApiExport_UpdateRowsFromResultsAsync(tools, createResults);
	}

	private static async Task<int> InsertRowViaTool(ToolDispatcher tools, ExportToApiRow row)
	{
		var res = await tools.Execute(new InsertRowTool(), new InsertRowInput(row));
		EnsureOk(res, "DAD/Write/Row");
		return res.Value;
	}

	private static async Task<List<Tuple3_IntIntString>> ProcessImportViaTool(ToolDispatcher tools, List<int> uids)
	{
		var imp = await tools.Execute(new ProcessImportTool(), new ProcessImportInput(uids));
		EnsureOk(imp, "DAD/Write/ProcessImport");
		// A null value becomes an empty list, which leaves the results update with nothing to do.
		return imp.Value ?? new List<Tuple3_IntIntString>();
	}

	private async Task DoApiExport_UpdateRowsFromResultsAsync(ToolDispatcher tools, List<Tuple3_IntIntString> res)
	{
		bool isError = false;
		if (res != null && res.Count > 0)
		{
			int trustedXoId = 0;
			foreach (var currRes in res)
			{
				_ = currRes.Item1;
				// The first nonzero object id among the results is kept and later ids are ignored.
				if (trustedXoId == 0)
					trustedXoId = currRes.Item2;

				var msg = currRes.Item3;
				if (msg.StartsWith("Error:"))
				{
					if (Errors == null)
						Errors = msg;
					else
						Errors = Errors + Environment.NewLine + msg;
					isError = true;
					continue;
				}

				// The first non-error message is kept even if it says "already has value". Later
				// messages containing that text are dropped.
				if (Results == null)
					Results = msg;
				else if (msg != null && !msg.Contains("already has value"))
					Results += " " + Environment.NewLine + msg;
			}

			// Linking needs all of these: no result was an error, an object id came back, the
			// activity has a positive id, and this item had no object yet. Results is then
			// replaced, not appended.
			if (!isError && trustedXoId > 0 && activity != null && activity.id > 0 && xo_id == 0)
			{
				xo_id = trustedXoId;
				// Relation type 37 connects the activity to the DAD object, whose id goes in rtB
				// (idC 0), as every reader of the link expects. The literal is passed as is.
				var rr = await tools.Execute(new CreateRelTool(), new CreateRelInput(activity.id, 0, 37, xo_id, 0, 0));
				EnsureOk(rr, "AE/Rel/Create");
				Results = "Activity successfully linked to DAD object.";
			}
		}
	}

	public async Task DoApiExport_AddAttachmentsAsync(ToolDispatcher tools)
	{
		int checkOnly = 1;
		// xo_id must already hold the DAD object id, set by a linking import or by the caller,
		// because every file reference is made under it.
		int Parent_id = xo_id;
		int AE_Project_id = proj_id;
		FileOperations fileOps = new FileOperations(proj_id, rootDir);

		try
		{
			// Events are loaded only when none are attached.
			if (activity.UserDrivenEvents == null || activity.UserDrivenEvents.Count == 0)
				activity.UserDrivenEvents = await LoadActivityUdesAsync(tools, activity.id, teamAE_id);

			if (activity.UserDrivenEvents != null && activity.UserDrivenEvents.Count > 0)
			{
				foreach (var ude in activity.UserDrivenEvents)
				{
					if (ude.Files == null)
						continue;
					foreach (var f in ude.Files)
					{
						checkOnly = 1;
						// This check call sends binary id 0 and the stored blob size. Its returned
						// status picks the action: 0 uploads the binary and then references it, 2
						// adds a reference without a binary, and any other value does nothing.
						var refFileStatus = await AddRefFileBinaryViaTool(
							tools,
							checkOnly,
							f.id,
							AE_Project_id,
							Parent_id,
							0,
							0,
							f.GetFileExtension(),
							f.GetBlobSize(),
							f.GetOriginalName());

						if (refFileStatus == 0)
						{
							await fileOps.LoadFileContents_AE_TryCache(tools, f, openFile: false);

							// A file that could not be read is reported and skipped, so the rest still
							// export and this one is tried again on the next export.
							if (f.Contents == null)
							{
								Errors = (Errors == null ? "" : Errors + Environment.NewLine) + $"Attachment {f.id} of activity {activity.D} {activity.id} could not be read and was not exported.";
								continue;
							}

							// Empty contents return file id 0 without inserting anything.
							var win32FileId = await InsertFileViaTool(tools, f.Contents);
							// The compression flag sent is 1 only when GetIsCompressed returns
							// true.
							int compress = f.GetIsCompressed() == true ? 1 : 0;

							checkOnly = 0;
							// The write call sends the byte count of the loaded contents, whereas
							// the check call sent the stored blob size.
							await AddRefFileBinaryViaTool(
								tools,
								checkOnly,
								f.id,
								AE_Project_id,
								Parent_id,
								win32FileId,
								compress,
								f.GetFileExtension(),
								f.Contents.Length,
								f.GetOriginalName());
							continue;
						}

						if (refFileStatus == 2)
						{
							checkOnly = 0;
							await AddRefFileViaTool(tools, checkOnly, f.id, AE_Project_id, Parent_id);
						}
					}
				}

				return;
			}
		}
		catch (Exception ex)
		{
			// Any exception stops all remaining files and is recorded in Errors rather than
			// rethrown, so callers learn of it only through Errors.
			if (Errors == null)
				Errors = $"Error exporting activity attachments for activity {activity.D} {activity.id}. {ex.Message}";
			else
				Errors = Errors + Environment.NewLine + $"Error exporting activity attachments for activity {activity.D} {activity.id}. {ex.Message}";
		}
	}

	private static async Task<int> AddRefFileViaTool(ToolDispatcher tools, int checkOnly, int fileId, int aeProjectId, int parentId)
	{
		var r = await tools.Execute(
			new AddRefFileTool(),
			new AddRefFileInput(checkOnly, fileId, aeProjectId, parentId));
		EnsureOk(r, "DAD/Write/AddRefFile");
		return r.Value;
	}

	/// <summary>
	/// The extension is passed through DadLocalFileRules.WithLeadingDot, and a null original name
	/// is sent as an empty string.
	/// </summary>
	private static async Task<int> AddRefFileBinaryViaTool(ToolDispatcher tools,
		int checkOnly, int fileId, int aeProjectId, int parentId, int binaryId, int isCompressed,
		string fileExtension, int length, string originalName)
	{
		var r = await tools.Execute(
			new AddRefFileBinaryTool(),
			new AddRefFileBinaryInput(checkOnly, fileId, aeProjectId, parentId, binaryId, isCompressed,
				DadLocalFileRules.WithLeadingDot(fileExtension), length, originalName ?? string.Empty));
		EnsureOk(r, "DAD/Write/AddRefFileBinary");
		return r.Value;
	}

	private static async Task<int> InsertFileViaTool(ToolDispatcher tools, byte[] bytes)
	{
		if (bytes == null || bytes.Length == 0)
			return 0;
		var r = await tools.Execute(new InsertFileTool(), new InsertFileInput(bytes));
		EnsureOk(r, "DAD/Write/File");
		return r.Value;
	}

	/// <summary>
	/// Unsubscribed events are included. A null value becomes an empty list, so the caller's file
	/// loop is skipped.
	/// </summary>
	private static async Task<List<UserDrivenEvent>> LoadActivityUdesAsync(ToolDispatcher tools, int activityId, int teamAeId)
	{
		var r = await tools.Execute(new LoadActivityUserEventsTool(),
			new LoadActivityUserEventsInput(activityId, teamAeId, IncludeUnsubscribed: true));
		EnsureOk(r, "AE/Activity/UdeTimeline");
		return r.Value ?? new List<UserDrivenEvent>();
	}

	/// <summary>
	/// The exception message prefers the tool's UserMessage, then its Callinfo text, then
	/// "&lt;what&gt; failed.". For example, with what "DAD/Write/File" and neither of the others
	/// set, it reads "DAD/Write/File failed."
	/// </summary>
	private static void EnsureOk<T>(AEToolResult<T> r, string what)
	{
		if (!r.Success)
			throw new Exception(r.UserMessage ?? r.Callinfo?.ToString() ?? what + " failed.");
	}
}
