namespace Telbevex.Base.Notifications;

#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Telbevex.Base.Rel;

#endregion

/// <summary>
/// One answer the user can give to a request to join a team or project.
/// 
/// Whoever receives a pending request can let the person in at one of
/// the roles, turn them away and let them ask again, or turn them away
/// for good.
/// 
/// This type gathers the stored meaning, the way it is shown to the
/// user, and the key that names it.
/// </summary>
public sealed record AccessRequestAnswer(string Key, AccessRequestAnswerKind Kind, Telbevex.Base.Rel.Rel_Parent_User.enRole Role, string Name, string Meaning, string ButtonText)
{
	#region Properties

	/// <summary>
	/// The key that names this answer.
	/// </summary>
    public string Key { get; init; } = Key;

	/// <summary>
	/// Whether this answer is a role answer rather than a refusal.
	/// </summary>
    public AccessRequestAnswerKind Kind { get; init; } = Kind;

	/// <summary>
	/// The role a role answer grants. None for the refusals.
	/// </summary>
    public Telbevex.Base.Rel.Rel_Parent_User.enRole Role { get; init; } = Role;

	/// <summary>
	/// The name shown for the answer: a role's name, or "Deny and
	/// block".
	/// </summary>
    public string Name { get; init; } = Name;

    /// <summary>
    /// What the answer means, in a sentence of its own.
    /// </summary>
    public string Meaning { get; init; } = Meaning;

	/// <summary>
	/// The text of the confirmation button for this answer: "Approve as
	/// Admin", "Deny and block".
	/// </summary>
    public string ButtonText { get; init; } = ButtonText;

	/// <summary>
	/// The stored status this answer turns into.
	/// </summary>
    public Telbevex.Base.Rel.Rel_Parent_User.enStatus Status => this.Kind switch
	{
		AccessRequestAnswerKind.Approve => Telbevex.Base.Rel.Rel_Parent_User.enStatus.Approved,
		AccessRequestAnswerKind.Deny => Telbevex.Base.Rel.Rel_Parent_User.enStatus.Denied,
		_ => Telbevex.Base.Rel.Rel_Parent_User.enStatus.DeniedAndBlocked,
	};
	#endregion
}

/// <summary>
/// The answers being offered for one pending request, written out in full
/// sentences.
///
/// The roles offered are the same ones a team or project itself defines
/// as its roles: MembershipRoleWords holds one wording for each. There
/// is no second list of role names here.
/// </summary>
public sealed class AccessRequestAnswers
{
	#region Constructors

	/// <summary>
	/// Writes the answers for this request.
	/// </summary>
	public AccessRequestAnswers(PendingAccessRequest request)
	{
		// Only the request itself is required; every text field on it may be null or blank, and
		// each falls back to an empty string rather than throwing.
		ArgumentNullException.ThrowIfNull(request, nameof(request));
		this.IsProject = request.IsProjectRequest;
		string trimmedName = (request.RequestingUserName ?? "").Trim();
		// A blank name falls back to the email, so the sentence still names someone; if both are
		// blank the sentence starts with nothing.
		this.PersonName = trimmedName.Length > 0 ? trimmedName : (request.RequestingUserEmail ?? "").Trim();
		this.Email = (request.RequestingUserEmail ?? "").Trim();
		this.Note = (request.Message ?? "").Trim();
		// The first word of the trimmed name, so "Ana Lopez" gives "Ana"; a blank name gives an
		// empty string, and the question and meanings then say "them" and "They".
		string firstName = (trimmedName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "");
		string placeWord = this.IsProject ? "project" : "team";
		IReadOnlyList<string> parts = request.ContextParts();
		// The last part is the place itself; the rest lead up to it, in
		// chain order.
		this.PlaceLast = parts.Count > 0 ? parts[^1] : (request.ParentName ?? "");
		// With parts "Acme", "Cars", "Events" this is "Acme › Cars › " and PlaceLast is "Events";
		// with one part or none the lead is empty.
		this.PlaceLead = parts.Count > 1
			? String.Join(" › ", parts.Take(parts.Count - 1)) + " › "
			: "";
		// A project request never uses its own name here, while a team request names the team when
		// it has a name.
		string destination = this.IsProject
			? "the project"
			: (String.IsNullOrWhiteSpace(request.ParentName) ? "the team" : request.ParentName.Trim());
		this.Sentence = this.PersonName + " asks to join " + destination + ".";
		this.Question = firstName.Length > 0
			? $"Let {firstName} join the {placeWord} as"
			: $"Let them join the {placeWord} as";
		// The key drops the spaces from the role's name, so "Team Lead" keys as "TeamLead"; two
		// role names that differ only by spaces would share a key.
		this.Roles = MembershipRoleWords.For(this.IsProject)
			.Select(w => new AccessRequestAnswer(w.Name.Replace(" ", ""), AccessRequestAnswerKind.Approve, w.Role, w.Name, w.Meaning, "Approve as " + w.Name))
			.ToArray();
		string subject = firstName.Length > 0 ? firstName : "They";
		// Both refusals carry no role, and their Kind picks the stored status through
		// AccessRequestAnswer.Status.
		this.Refusals = new[]
		{
			new AccessRequestAnswer("Deny", AccessRequestAnswerKind.Deny, Telbevex.Base.Rel.Rel_Parent_User.enRole.None, "Deny", $"{subject} can ask again later.", "Deny"),
			new AccessRequestAnswer("DenyAndBlock", AccessRequestAnswerKind.DenyAndBlock, Telbevex.Base.Rel.Rel_Parent_User.enRole.None, "Deny and block", $"{subject} cannot ask again.", "Deny and block"),
		};
	}
	#endregion

	#region Properties

    /// <summary>
	/// True when the request is to join a project rather than a team.
	/// </summary>
    public bool IsProject { get; }

	/// <summary>
	/// The name the person gave, or their email where they gave none.
	/// </summary>
    public string PersonName { get; }

	/// <summary>
	/// The person's email address.
	/// </summary>
    public string Email { get; }

    /// <summary>
	/// The note the person sent with the request, if any.
	/// </summary>
    public string Note { get; }

	/// <summary>
	/// The places leading up to the one asked for, joined ("Acme ›
	/// Cars › "), and the name of that place itself.
	/// </summary>
    public string PlaceLead { get; }
    public string PlaceLast { get; }

	/// <summary>
	/// "Ana asks to join the Events team."
	/// </summary>
    public string Sentence { get; }

	/// <summary>
	/// The question the roles complete: "Let Ana join the team as".
	/// </summary>
    public string Question { get; }
    /// <summary>
    /// One approve answer per role in MembershipRoleWords, in that list's order.
    /// </summary>
    public IReadOnlyList<AccessRequestAnswer> Roles { get; }
    /// <summary>
    /// Always the two refusals, Deny first, then Deny and block.
    /// </summary>
    public IReadOnlyList<AccessRequestAnswer> Refusals { get; }

	/// <summary>
	/// Every answer, roles first, then the refusals.
	/// </summary>
	public IEnumerable<AccessRequestAnswer> All => this.Roles.Concat(this.Refusals);
	#endregion

	#region Public Methods

    /// <summary>
	/// Whether an answer the user chose turns into a response that can
	/// be sent, and with it the status and role being sent.
	/// </summary>
	public static bool TryGetResponse(AccessRequestAnswer answer, out Telbevex.Base.Rel.Rel_Parent_User.enStatus status, out Telbevex.Base.Rel.Rel_Parent_User.enRole role)
	{
		status = Telbevex.Base.Rel.Rel_Parent_User.enStatus.RequestPending;
		role = Telbevex.Base.Rel.Rel_Parent_User.enRole.None;
		// An approve answer with no role cannot be sent, and the outs are left as pending and no
		// role.
		if (answer is null || answer.Kind == AccessRequestAnswerKind.Approve && answer.Role == Telbevex.Base.Rel.Rel_Parent_User.enRole.None)
		{
			return false;
		}
		status = answer.Status;
		// The refusals send no role.
		role = answer.Kind == AccessRequestAnswerKind.Approve ? answer.Role : Telbevex.Base.Rel.Rel_Parent_User.enRole.None;
		return true;
	}
	#endregion

	/// <summary>
	/// Shown while no answer has been picked yet.
	/// </summary>
	public const string Hint = "Pick a role, or Deny.";
	/// <summary>
	/// The button text while no role has been picked.
	/// </summary>
	public const string NoChoiceButtonText = "Approve";
}
