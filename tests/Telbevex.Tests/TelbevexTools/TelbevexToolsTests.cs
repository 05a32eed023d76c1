/*
 * Runs the master-database tools end to end against canned HTTP answers served by a ToolApiHost.
 * Each test registers answers per path, builds a dispatcher with the default target (V6 in one
 * case), executes tools and checks two things. The first is the typed results mapped from the
 * JSON. The second is the recorded requests: query names, method, body, the ActivityExchange
 * target and the simulator key. Further cases cover empty id lists, which send nothing, and
 * failures. A call-info fault or an HTTP error makes an unsuccessful result, carries the server's
 * message and raises a toast.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Telbevex.Tools.Access;
using Telbevex.L4.Toolbox.Telbevex.Tools.Admin;
using Telbevex.L4.Toolbox.Telbevex.Tools.Auth;
using Telbevex.L4.Toolbox.Telbevex.Tools.Blob;
using Telbevex.L4.Toolbox.Telbevex.Tools.Names;
using Telbevex.L4.Toolbox.Telbevex.Tools.Startup;
using Telbevex.L4.Toolbox.Telbevex.Tools.Teams;
using Telbevex.L4.Toolbox.Telbevex.Tools.Users;
using Xunit;

namespace Telbevex.Tests.TelbevexTools;

/// <summary>
/// The master-database tools (006), each run through the ToolDispatcher and a simulator-key
/// PipelineActivityExchange against the API on 127.0.0.1.
/// </summary>
public class TelbevexToolsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so answers, recorded requests and toasts start
    /// empty in every test.
    /// </summary>
    private readonly ToolApiHost api = new();

    public void Dispose() => api.Dispose();

    /// <summary>
    /// JSON shape of a master object: a is the numeric object type and d the name.
    /// </summary>
    private static object Obj(int id, ObjTypes type, string name) => new { id, a = (int)type, d = name };

    [Fact]
    public async Task Sign_in_sends_the_claims_and_reads_the_user()
    {
        api.Answer("api/AppStartup/AuthenticatedUser", new { userObjId = 42, displayName = "Ada", minDesktopVersion = "6.1" });
        var tools = await api.Dispatcher();

        // Six claim values go in, but only five are checked on the wire; the fourth value is not
        // among them.
        var res = await tools.Execute(new AuthenticatedUserTool(), new AuthenticatedUserInput("oid-1", "b2c", "ada@x.test", "ada@x.test", "Lovelace", "Ada"));

        Assert.True(res.Success);
        Assert.Equal(new AuthenticatedUserResult(42, "Ada", "6.1"), res.Value);
        var sent = api.Only("api/AppStartup/AuthenticatedUser");
        // The sign-in goes as a GET to the ActivityExchange target and carries the dispatcher's
        // simulator key.
        Assert.Equal(("GET", "ActivityExchange", "sim-key"), (sent.Method, sent.DbTarget, sent.SimulatorKey));
        Assert.Equal(new[] { "oid-1", "b2c", "ada@x.test", "Lovelace", "Ada" },
            new[] { sent.Query["aadIdKey"], sent.Query["aadIdentityProvider"], sent.Query["displayableId"], sent.Query["familyName"], sent.Query["givenName"] });
    }

    [Fact]
    public async Task Project_selection_lists_the_rows_and_loads_the_chosen_context()
    {
        api.Answer("api/AppStartup/ProjectSelection", new
        {
            rows = new[] { new { client = Obj(1, ObjTypes.Client, "Acme"), asset = Obj(2, ObjTypes.Asset, "Plant"), project = Obj(3, ObjTypes.Project, "Line 4"),
                team = Obj(4, ObjTypes.Team, "Crew"), parentUserRelId = 5, teamStatus = 1, teamRole = 2, pendingAccessRequests = 3 } }
        });
        api.Answer("api/AppStartup/Captu", new
        {
            client = Obj(1, ObjTypes.Client, "Acme"), project = Obj(3, ObjTypes.Project, "Line 4"), team = Obj(4, ObjTypes.Team, "Crew"),
            user = Obj(7, ObjTypes.User, "Ada"), activityExchangeDb = new { server = "sql1", database = "ae4", categoryId = 1 },
        });
        // Both inputs below are empty, yet the query carries the user, project and team ids 7, 11
        // and 13, taken from the dispatcher's context rather than from the tool input.
        var tools = await api.Dispatcher();

        var rows = (await tools.Execute(new ProjectSelectionTool(), new ProjectSelectionInput())).Value!;
        var captu = (await tools.Execute(new LoadCaptuTool(), new CaptuInput())).Value!;

        var row = Assert.Single(rows);
        Assert.Equal(("Acme", "Plant", "Line 4", "Crew"), (row.Client.D, row.Asset.D, row.Project.D, row.Team.D));
        // An object whose a is the Project type is read into the Project class.
        Assert.IsType<Project>(row.Project);
        Assert.Equal((5, 1, 2, 3), (row.ParentUserRelId, row.TeamStatus, row.TeamRole, row.PendingAccessRequests));
        var q = api.Only("api/AppStartup/ProjectSelection").Query;
        Assert.Equal(("7", "11", "13"), (q["untrusted_user_id"], q["proj_id"], q["teamTelbevex_id"]));
        Assert.Equal((3, 7), (captu.Project.id, captu.User.id));
        // The context answer has no asset and no world database, so both come back null.
        Assert.Null(captu.Asset);
        Assert.Equal(("sql1", "ae4"), (captu.ActivityExchangeDb.Server, captu.ActivityExchangeDb.Database));
        Assert.Null(captu.WorldDb);
        Assert.Equal("11", api.Only("api/AppStartup/Captu").Query["proj_id"]);
    }

    [Fact]
    public async Task Access_requests_are_filed_listed_and_answered()
    {
        api.Answer("api/AppStartup/RequestAccess", new { status = 1, reason = 4 });
        api.Answer("api/AccessRequest/Pending", new
        {
            requests = new object[] { new { relId = 9, requestingUserId = 8, requestingUserName = "Bob", parentName = "Crew", parentType = "Team", message = "  let me in " } }
        });
        api.Answer("api/AccessRequest/Respond", new { success = true, newStatus = 2, newRole = 3 });
        var tools = await api.Dispatcher();

        // The activation code and the message go as query values.
        var filed = await tools.Execute(new RequestAccessTool(), new RequestAccessInput("ABC-123", "hello"));
        var pending = await tools.Execute(new ListPendingAccessRequestsTool(), new ListPendingAccessRequestsInput());
        var answered = await tools.Execute(new RespondToAccessRequestTool(), new RespondToAccessRequestInput(9, 2, 3));

        Assert.Equal(new RequestAccessResult(1, 4), filed.Value);
        Assert.Equal(("ABC-123", "hello"), (api.Only("api/AppStartup/RequestAccess").Query["activationCode"], api.Only("api/AppStartup/RequestAccess").Query["shortMessage"]));
        var request = Assert.Single(pending.Value!);
        // The message "  let me in " arrives trimmed, and parentName is read into TeamName.
        Assert.Equal((9, "Bob", "Crew", "let me in"), (request.RelId, request.RequestingUserName, request.TeamName, request.Message));
        Assert.Equal(new RespondToAccessRequestResult(true, 2, 3), answered.Value);
        var respond = api.Only("api/AccessRequest/Respond");
        // Answering a request is a POST carrying the ids in the query.
        Assert.Equal(("POST", "9", "2", "3"), (respond.Method, respond.Query["relId"], respond.Query["newStatus"], respond.Query["newRole"]));
    }

    [Fact]
    public async Task Users_teams_and_names_are_loaded()
    {
        // One of the two returned objects is Team-typed, and the assertion below keeps only user
        // 21, so objects of other types are left out.
        api.Answer("api/Users/Load", new { users = new[] { Obj(21, ObjTypes.User, "Ada"), Obj(22, ObjTypes.Team, "not a user") } });
        api.Answer("api/Projects/TeamsForClientProject/All", new
        {
            rows = new object[]
            {
                new { team = Obj(4, ObjTypes.Team, "Crew"), clientTeamRel = new { id = 50, parentId = 1, childId = 4 }, projectTeamRel = new { id = 51, parentId = 3, childId = 4 } },
                new { team = Obj(5, ObjTypes.Team, "No client link") },
            }
        });
        api.Answer("api/Obj/Names", new { rows = new[] { new { id = 21, name = "Ada" } } });
        var tools = await api.Dispatcher();

        // The ids go comma-joined in the join query value.
        var users = (await tools.Execute(new LoadUsersTool(), new LoadUsersInput(new[] { 21, 22 }))).Value!;
        var teams = (await tools.Execute(new TeamsForClientProjectTool(), new TeamsForClientProjectInput(1, 3, ApprovedOnly: false))).Value!;
        // The name lookup sends its ids as a JSON array in the body.
        var names = (await tools.Execute(new GetUserAndTeamNamesTool(), new GetUserAndTeamNamesInput(new List<int> { 21 }))).Value!;

        Assert.Equal(21, Assert.Single(users).id);
        Assert.Equal("21,22", api.Only("api/Users/Load").Query["join"]);
        var team = Assert.Single(teams);
        // Only the team with both links is kept, its client link in Item2 and its project link in
        // Item3; the team without links is dropped.
        Assert.Equal(("Crew", 50, 51), (team.Item1.D, team.Item2.id, team.Item3.id));
        Assert.Equal(("1", "3"), (api.Only("api/Projects/TeamsForClientProject/All").Query["clientId"], api.Only("api/Projects/TeamsForClientProject/All").Query["projectId"]));
        Assert.Equal((21, "Ada"), (Assert.Single(names).Item1, names[0].Item2));
        Assert.Contains("[21]", api.Only("api/Obj/Names").Body);
    }

    [Fact]
    public async Task Blob_write_uploads_the_file_and_returns_its_id()
    {
        api.Answer("api/Blob/Write", new { blobFileId = 77 });
        var tools = await api.Dispatcher();

        // dataLength is the byte count (3), the name and extension go in the query, and the bytes
        // go raw in a multipart body.
        var res = await tools.Execute(new WriteBlobTool(), new WriteBlobInput(new FileAddition { Filename = "photo", FileExtension = ".png", BinaryData = new byte[] { 1, 2, 3 } }));

        Assert.Equal(77, res.Value);
        var sent = api.Only("api/Blob/Write");
        Assert.Equal(("3", "photo", ".png"), (sent.Query["dataLength"], sent.Query["filename"], sent.Query["fileExtension"]));
        Assert.StartsWith("multipart/form-data", sent.ContentType);
        Assert.Contains("\u0001\u0002\u0003", sent.Body);
    }

    [Fact]
    public async Task Approved_only_asks_the_approved_route()
    {
        api.Answer("api/Projects/TeamsForClientProject/Approved", new { rows = Array.Empty<object>() });
        var tools = await api.Dispatcher();

        // ApprovedOnly true asks the Approved route instead of All.
        var res = await tools.Execute(new TeamsForClientProjectTool(), new TeamsForClientProjectInput(1, 3, ApprovedOnly: true));

        Assert.Empty(res.Value!);
        Assert.Single(api.Requests, r => r.Path == "/api/Projects/TeamsForClientProject/Approved");
    }

    [Fact]
    public async Task Resequencing_a_link_writes_to_the_live_database()
    {
        api.Answer("api/Admin/RelUpdateSeq", new { });
        // Built for V6, the request still reports the ActivityExchange target.
        var tools = await api.Dispatcher(Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        // The inputs 5, 21 and 3 go out as rtA, idC and seq; the second argument (20) is not
        // checked.
        Assert.True((await tools.Execute(new AdminUpdateSeqTool(), new AdminUpdateSeqInput(5, 20, 21, 3))).Success);

        var sent = api.Only("api/Admin/RelUpdateSeq");
        Assert.Equal(("ActivityExchange", "5", "21", "3"), (sent.DbTarget, sent.Query["rtA"], sent.Query["idC"], sent.Query["seq"]));
    }

    [Fact]
    public async Task Empty_id_lists_send_nothing()
    {
        // Empty id lists return empty results, and no request is made.
        var tools = await api.Dispatcher();

        Assert.Empty((await tools.Execute(new LoadUsersTool(), new LoadUsersInput(Array.Empty<int>()))).Value!);
        Assert.Empty((await tools.Execute(new GetUserAndTeamNamesTool(), new GetUserAndTeamNamesInput(new List<int>()))).Value!);
        Assert.Empty(api.Requests);
    }

    [Fact]
    public async Task A_faulted_answer_or_an_http_error_fails_the_run_with_the_server_message()
    {
        // One answer carries a call-info fault with a message, and the other fails with HTTP 500.
        api.Answer("api/AppStartup/ProjectSelection", null, callinfo: new { exceptionEncountered = true, msgs = new[] { "Project database offline" } });
        api.Answer("api/AccessRequest/Pending", null, status: 500);
        var tools = await api.Dispatcher();

        var faulted = await tools.Execute(new ProjectSelectionTool(), new ProjectSelectionInput());
        var broken = await tools.Execute(new ListPendingAccessRequestsTool(), new ListPendingAccessRequestsInput());

        Assert.False(faulted.Success);
        Assert.Contains("Project database offline", faulted.UserMessage);
        Assert.False(broken.Success);
        Assert.Contains("500", broken.UserMessage);
        // Each failed run raises one toast, so there are two in total.
        Assert.Equal(2, api.Toasts.Count);
    }
}
