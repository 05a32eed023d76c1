using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Users;
using Telbevex.L4.Toolbox.Telbevex.Tools.Blob;
using Telbevex.L4.Toolbox.Telbevex.Tools.Names;
using Telbevex.L4.Toolbox.Telbevex.Tools.Objects;
using Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;
using Telbevex.L4.Toolbox.Telbevex.Tools.Reports;
using Telbevex.L4.Toolbox.Telbevex.Tools.Startup;
using Telbevex.L4.Toolbox.Telbevex.Tools.Teams;
using Telbevex.L4.Toolbox.Telbevex.Tools.Users;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.UI.Core.Toolsets
{
	/// <summary>
	/// Telbevex business operations — the typed Object/Relationship/Name APIs (<c>Telbevex.L4.Toolbox.Telbevex</c>), executed
	/// through the dispatcher. Each call is one async round-trip that returns raw domain values.
	/// </summary>
	public sealed class TelbevexToolset : DomainTools
	{
		/// <summary>
		/// Every call from this toolset runs against ToolDbTarget.Telbevex. The dispatcher is
		/// handed to the base as a factory rather than as an instance.
		/// </summary>
		public TelbevexToolset(Func<ToolDispatcher> dispatcher)
			: base(dispatcher, ToolDbTarget.Telbevex) { }

		/// <summary>
		/// Task: loads the object with the given id.
		/// </summary>
		public Task<Obj?> LoadObjAsync(int id) => GetObjAsync(id);

		/// <summary>
		/// Task: updates the object's "C" column to a new specified value.
		/// </summary>
		public async Task<bool> UpdateCAsync(int id, int newValue)
		{
			// The column is named by the text "C", so it must match the field name the update tool
			// expects.
			var tResult = await D.Execute(new TelbevexUpdateObjFieldTool(), new TelbevexUpdateObjFieldInput(
				id, "C", newValue));

			// Only the success flag is passed back; any value the tool returns is dropped.
			return tResult.Success;
		}

		/// <summary>
		/// Task: pre-deletes the specified object.
		/// </summary>
		/// <param name="id">The ID of the object being prepped for deletion.</param>
		public Task PrepareForDeleteAsync(int id) => DeleteObjAsync(id);

		/// <summary>
		/// Task: creates an <see cref="Obj"/> object and its related system attributes and 
		/// sets the starting values for all of the input parameters.  Returns the new object.
		/// </summary>
		/// <param name="a">The first starting value.</param>
		/// <param name="b">The second starting value.</param>
		/// <param name="c">The third starting value.</param>
		/// <param name="d">The starting text value.</param>
		/// <param name="e">The starting version value.</param>
		/// <returns>The new <see cref="Obj"/>.</returns>
		public Task<Obj?> CreateAndGetSystemAttsAsync(int a, int b, int c, string d, int e) => CreateObjAndGetSystemAttsAsync(a, b, c, d, e);

		/// <summary>
		/// Task: asks the API to retrieve the names belonging to the given ids.
		/// If no ids are given, it returns NULL. This method is used for users and for teams.
		/// </summary>
		/// <param name="ids">The IDs of the users or teams from which we would like to extract the Name.</param>
		/// <returns>A Task returning the list of id/name pairs.</returns>
		public async Task<List<Tuple2_IntString>?> GetUserAndTeamNamesAsync(List<int> ids)
		{
			// A null or empty id list returns null at once, with no round-trip. This differs from
			// the empty list returned below, so callers can tell "nothing asked" from "nothing
			// found".
			if (ids == null || ids.Count == 0) return null;

			var tResult = await D.Execute(
				new GetUserAndTeamNamesTool(), new GetUserAndTeamNamesInput(ids));

			// When the tool gives no value, this returns an empty list rather than null. Only the
			// early return above yields null.
			return tResult.Value ?? new List<Tuple2_IntString>();
		}

		/// <summary>
		/// 20240102-Task: Searches for a relationship using the <paramref name="rtA"/>, <paramref name="rtB"/>, 
		/// <paramref name="idP"/>, and/or <paramref name="idC"/>.  Returns a task
		/// returning <see cref="Rel"/> objects.
		/// </summary>
		public Task<List<Rel>?> GetMatchesAsync(RelTypes rtA, int rtB, int idP, int idC) => GetRelMatchesAsync((int)rtA, rtB, idP, idC);

		/// <summary>
		/// Retrieve all of the child relationships of the given relationship type, given a List of
		/// parent IDs.  Return the rels.
		/// </summary>
		/// <param name="rtA">The <see cref="RelTypes"/> for which we would like the children to be returned.</param>
		/// <param name="idPs">The list of IDs for which we want to see the children.</param>
		/// <returns>A Task returning the list of <see cref="Rel"/>.</returns>
		public Task<List<Rel>?> GetChildMatchesAsync(RelTypes rtA, List<int> idPs) => GetRelChildMatchesAsync((int)rtA, idPs);

		/// <summary>
		/// 20240103-Task: Creates a relationship based on a given <see cref="Rel"/>.
		/// </summary>
		/// <param name="rel">The <see cref="Rel"/> we want to create.</param>
		/// <returns>A Task returning <see cref="Rel"/>.</returns>
		public Task<Rel?> CreateAsync(Rel rel) => CreateRelAsync(rel);

		/// <summary>
		/// 20240103-Task: Creates a relationship based on its individual properties.
		/// </summary>
		public Task<Rel?> CreateAsync(int idP, int idC, RelTypes rtA, int rtB, int rtC, int Seq) 
			=> CreateRelAsync(idP, idC, rtA, rtB, rtC, Seq);

		/// <summary>
		/// 20240103-Task: Updates a relationship based on a given <see cref="Rel"/>,
		/// or creates a new one if it doesn't exist.
		/// </summary>
		/// <param name="rel">The <see cref="Rel"/> we want to update or create.</param>
		/// <returns>A Task returning <see cref="Rel"/>.</returns>
		public Task<Rel?> Create_Or_UpdateAsync(Rel rel) => CreateOrUpdateRelAsync(rel);

		/// <summary>
		/// Task: Creates or updates a relationship based on the parent, the child, the RelType codes, and the newSeq.
		/// </summary>
		public Task<Rel?> Create_Or_UpdateAsync(int idP, int idC, RelTypes rtA, int new_rtB, int new_rtC, int new_Seq)
			=> CreateOrUpdateRelAsync(idP, idC, (int)rtA, new_rtB, new_rtC, new_Seq);

		/// <summary>
		/// Returns the user's rel with respect to the parent object.
		/// </summary>
		/// <param name="parent_a">The <see cref="ObjTypes"/> of the parent.</param>
		/// <param name="parent_id">The parent object's id.</param>
		/// <param name="user_id">The id of the user being asked about.</param>
		/// <returns>The <see cref="Rel_Parent_User"/> of the user and the parent.</returns>
		public async Task<Rel_Parent_User?> GetUserRelWithParentAsync(ObjTypes parent_a, int parent_id, int user_id)
		{
			var tResult = await D.Execute(
				new GetUserRelWithParentTool(), new GetUserRelWithParentInput(parent_a, parent_id, user_id));

			// The tool's value is returned without a success check, so a failed call and a missing
			// relationship both reach the caller as the same result.
			return tResult.Value;
		}

		// ---- DomainTools adapter overrides ---------------------------------
		// Thin bridges from the DomainTools contract to the typed Telbevex.* operations.
		public override async Task<Obj?> GetObjAsync(int id)
		{
			// Whatever the tool returns is passed through, so this gives null when it has no
			// object.
			var tResult = await D.Execute(new TelbevexLoadObjTool(), new TelbevexLoadObjInput(id));
			return tResult.Value;
		}

		/// <summary>
		/// The relation codes arrive here as plain ints; the public wrapper casts RelTypes before
		/// calling.
		/// </summary>
		public override async Task<List<Rel>?> GetRelMatchesAsync(int rtA, int rtB, int idP, int idC)
		{
			var tResult = await D.Execute(new TelbevexMatchRelTool(), new TelbevexMatchRelInput(rtA, rtB, idP, idC));
			// Although the return type is nullable, a missing value comes back as an empty list,
			// so this never returns null.
			return tResult.Value ?? new List<Rel>();
		}

		public override async Task<List<Rel>?> GetRelChildMatchesAsync(int rtA, IReadOnlyList<int> idPs)
		{
			var tResult = await D.Execute(new TelbevexChildMatchesTool(), new TelbevexChildMatchesInput(rtA, idPs));
			// As with the match lookup, a missing value becomes an empty list, never null.
			return tResult.Value ?? new List<Rel>();
		}

		public override async Task<Rel?> CreateRelAsync(int idP, int idC, RelTypes rtA, int rtB, int rtC, int seq)
		{
			// The tool input takes the relation type as an int code, so the enum is cast here.
			var tResult = await D.Execute(new TelbevexCreateRelTool(), new TelbevexCreateRelInput(
				idP, idC, (int)rtA, rtB, rtC, seq));

			return tResult.Value;
		}

		public override async Task<Rel?> CreateOrUpdateRelAsync(int idP, int idC, int rtA, int new_rtB, int new_rtC, int new_Seq)
		{
			// rtA is already an int code at this point; the public overload did the cast.
			var tResult = await D.Execute(new TelbevexUpsertRelTool(), new TelbevexUpsertRelInput(
				idP, idC, rtA, new_rtB, new_rtC, new_Seq));

			return tResult.Value;
		}

		public async Task<int> WriteBlobAsync(FileAddition file)
		{
			var tResult = await D.Execute(new WriteBlobTool(), new WriteBlobInput(file));

			// The tool's value is returned without a success check; callers get whatever the
			// result holds.
			return tResult.Value;
		}

		public Task UpdateStringAsync(int da_id, int rec_id, string newValue) => UpdateStringByRowIdAsync(rec_id, newValue);

		// ---- User profile / team / report hosting --------------------------
		// Wrappers over the user, team, report and access-log tools.

		/// <summary>
		/// Task: sets one of the user's notification preferences to the given flags value.
		/// </summary>
		public Task<AEToolResult<bool>> SetOwnNotificationPrefsAsync(int attId, int flagsValue)
			=> D.Execute(new UpdateNotificationPreferenceTool(), new UpdateNotificationPreferenceInput(attId, flagsValue));

		/// <summary>
		/// Invokes the tool that loads the users for the IDs that are given.
		/// Returns an empty list if nothing was loaded.
		/// </summary>
		public async Task<List<Telbevex.Base.Objects.User>> LoadUsersAsync(IReadOnlyList<int> ids)
		{
			var tResult = await D.Execute(new LoadUsersTool(), new LoadUsersInput(ids));
			// A missing value becomes an empty list, so callers can iterate the result without a
			// null check.
			return tResult.Value ?? new List<Telbevex.Base.Objects.User>();
		}

		/// <summary>
		/// Task: gets the set of teams relevant to a client-project view.
		/// Throws if the load fails.
		/// New code 23APR2025.
		/// </summary>
		public async Task<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>> GetTeamsForClientProjectAsync(

			// The client's ID.
			int clientId,

			// The project ID.
			int projectId,

			// If true, only approved teams will be returned.
			bool approvedOnly)
		{
			var tResult = await D.Execute(new TeamsForClientProjectTool(),
				new TeamsForClientProjectInput(clientId, projectId, approvedOnly));

			// Unlike the other wrappers here, a failed load throws instead of returning an empty
			// list. The message prefers the user-facing text, then the call info, then a fixed
			// fallback.
			if (!tResult.Success)
				throw new Exception(tResult.UserMessage ?? tResult.Callinfo?.ToString() ?? "Loading the project's teams failed.");

			// A successful call with no value still returns an empty list, so callers never see
			// null.
			return tResult.Value ?? new List<Tuple3_TeamRel_Client_TeamRel_Project_Team>();
		}

		/// <summary>
		/// The project-scoped user report: returns the user rows for the given project context.
		/// Throws if the load fails. New code 23APR2025.
		/// </summary>
		public async Task<List<spProjectUserReport_Row>> GetProjectUserReportAsync(int reportContext)
		{
			var tResult = await D.Execute(new ProjectUserReportTool(), new ProjectUserReportInput(reportContext));

			// A failed load throws, with the same message precedence as the team load: user text,
			// then call info, then the fixed text.
			if (!tResult.Success)
				throw new Exception(tResult.UserMessage ?? tResult.Callinfo?.ToString() ?? "Loading the project user report failed.");

			// A successful call with no rows returns an empty list rather than null.
			return tResult.Value ?? new List<spProjectUserReport_Row>();
		}

		/// <summary>
		/// Task: Logs a visit event, recording the client device, the app version and an optional error message.
		/// </summary>
		/// <param name="deviceDetails">The details of the device from which the user is logging in.</param>
		/// <param name="versionInfo">The app version.</param>
		/// <param name="errorMessage">The error message to log, if there is one.</param>
		public async Task LogAccessAsync(string deviceDetails, string versionInfo, string errorMessage)
		{
			// Null arguments are turned into empty strings, so the tool input never carries a
			// null. The result is not inspected, so a failed log write does not surface to the
			// caller.
			await D.Execute(new LogAccessTool(), new LogAccessInput(
				deviceDetails ?? string.Empty, versionInfo ?? string.Empty, errorMessage ?? string.Empty));
		}
	}
}
