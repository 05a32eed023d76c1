/*
 * Tests AlertsViewModel with a fake Session that is at once the session context, the UI dispatcher
 * and the notification service. It defaults to role PC and team 31. The first test uses AeHarness
 * with canned answers for four endpoints and runs AcknowledgeDesignChange. It then checks the
 * activity's flags, the message shown, and the bodies sent to create the event and the link. The
 * second test builds the view model as role TL and expects no clearing and no alert.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Tests.AeTools;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.Toolsets;
using Xunit;

namespace Telbevex.Tests.UICore;

/// <summary>The activity alert: who may clear it, and the acknowledge job through the toolset.</summary>
public class AlertsTests
{
    /// <summary>
    /// Members these tests don't use return null!, empty strings or false. Invoke runs the action
    /// at once, so messages are in Shown before the awaited call returns.
    /// </summary>
    sealed class Session : ISessionContext, IUiDispatcher, INotificationService
    {
        public readonly List<string> Shown = new();
        /// <summary>
        /// PC is the default, so the view model may clear alerts unless a test sets another role,
        /// as the second test does.
        /// </summary>
        public TelbevexConstants.TelbevexRoles CurrentRole { get; set; } = TelbevexConstants.TelbevexRoles.PC;
        public Team TeamAE { get; } = new Team { id = 31 };
        public int TeamAEId => TeamAE.id;
        public Obj ProjOrTeamAE => TeamAE;
        public User UserAE => null!;
        public User UserTelbevex => null!;
        public Project Project => null!;
        public Project ProjectAE => null!;
        public Client Client => null!;
        public bool SupportsDadOperations => false;
        public bool IsOffline => false;
        public string WorldSourceLabel => "";
        public string WorldObjectNoun => "";
        public string WorldObjectNounLower => "";
        public ActivityStateForAppScope GetActivityStateForAppScope(ActivityInstance.State state) => null!;
        public string UsernameForId(int userTelbevexId) => "";
        public Task LoadUserAndTeamNames(List<int> userTelbevexIds) => Task.CompletedTask;
        public IReadOnlyList<XObj> CachedLayers { get; } = new List<XObj>();
        public void Invoke(Action action) => action();
        public void Notify(string caption, string content, NotificationCategory category) => Shown.Add($"{category} {content}");
        public void NotifyError(string content, Exception exception) => Shown.Add("error " + content);
        public void NotifyFunctionalityMissing() { }
    }

    [Fact]
    public async Task Acknowledging_a_design_change_clears_the_flags_and_links_the_activity_to_the_clearing_event()
    {
        using var h = new AeHarness();
        // The canned replies: the new event has id 900, the field update returns 1, and the link
        // create returns 61.
        h.Answer("Ude/Create", "{\"ude\":{\"id\":900,\"a\":614}}");
        h.Answer("Obj/UpdateFieldConditional", "1");
        h.Answer("PrimitivesRel/Create", "61");
        h.Answer("Activity/LinkedThingId", "{\"xObjId\":0}");
        // E starts as Modified | NameChanged. After acknowledging, only NameChanged is expected,
        // so Modified must be cleared.
        var ai = new ActivityInstance { id = 42, E = (int)(ActivityAlert.InfoFlag.Modified | ActivityAlert.InfoFlag.NameChanged) };
        ai.SystemAtts[5].DataRec = new DataRec { idD = 700 };
        var s = new Session();
        // The same Session fills three of the parameters. UserComment "seen" is expected to be
        // carried in the body of the created event.
        var vm = new AlertsViewModel(new ActivityFullyLoaded { Activity = ai }, s, h.Dispatcher, new AeToolset(() => h.Dispatcher, () => 7), s, s) { UserComment = "seen" };

        await vm.AcknowledgeDesignChange();

        // CanClearAlert and IsModified are both expected to read true after the acknowledgement.
        Assert.Equal((true, true, (int)ActivityAlert.InfoFlag.NameChanged), (vm.CanClearAlert, vm.IsModified, ai.E));
        Assert.Equal(new[] { "Success 1 activities updated successfully." }, s.Shown);
        var ude = h.Only("Ude/Create").Body;
        Assert.Contains("\"category\":1", ude);
        Assert.Contains("seen", ude);
        var link = h.Only("PrimitivesRel/Create").Body;
        // The link must go from activity 42 as parent to the new event 900 as child, with the type
        // ActivityInstance_UserDrivenEvent.
        Assert.Contains("\"parentId\":42", link);
        Assert.Contains("\"childId\":900", link);
        Assert.Contains($"\"relTypeId\":{(int)RelTypes.ActivityInstance_UserDrivenEvent}", link);
    }

    [Fact]
    public void Only_project_control_may_clear_an_alert()
    {
        var s = new Session { CurrentRole = TelbevexConstants.TelbevexRoles.TL };
        // The dispatcher and toolset are null! here because this test only constructs the view
        // model and reads two properties.
        var vm = new AlertsViewModel(new ActivityFullyLoaded { Activity = new ActivityInstance { id = 1, E = 0 } }, s, null!, null!, s, s);

        Assert.False(vm.CanClearAlert);
        Assert.Null(vm.alert);
    }
}
