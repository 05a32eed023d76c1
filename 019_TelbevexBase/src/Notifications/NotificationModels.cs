namespace Telbevex.Base.Notifications;

#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Telbevex.Base.Rel;
#endregion

public class DeviceRegistrationResponse
{
    /// <summary>
    /// When this is false, ErrorMessage carries the reason.
    /// </summary>
    public bool Success { get; set; }

    public int RegistrationId { get; set; }

    public string NotificationHubRegistrationId { get; set; }

    public string ErrorMessage { get; set; }
}

/// <summary>
/// A request to join a team or project, waiting on someone to say
/// whether the person may.
/// </summary>
public class PendingAccessRequest
{
	#region Properties

    /// <summary>
    /// Identifies the stored row that the response to this request updates.
    /// </summary>
    public int RelId { get; set; }

    /// <summary>
	/// The person asking to join.
	/// </summary>
    public int RequestingUserId { get; set; }
    public string RequestingUserName { get; set; } = "";
    public string RequestingUserEmail { get; set; } = "";
    public int ParentId { get; set; }
    public string ParentName { get; set; } = "";
    public string ParentType { get; set; } = "";

    /// <summary>
	/// The places leading up to the one asked for, so that it can be
	/// named without a further fetch.
	/// </summary>
    public string ClientName { get; set; } = "";
    public string AssetName { get; set; } = "";

    /// <summary>
	/// The project in the chain, if any.
	/// </summary>
    public string ProjectName { get; set; } = "";

    /// <summary>
	/// The team in the chain, if any.
	/// </summary>
    public string TeamName { get; set; } = "";
    /// <summary>
    /// The comparison ignores case. Any other ParentType, including empty, counts as a team
    /// request.
    /// </summary>
    public bool IsProjectRequest => String.Equals(this.ParentType, "Project", StringComparison.OrdinalIgnoreCase);
    public int CurrentStatus { get; set; }
    public int CurrentRole { get; set; }
    public string Message { get; set; }

	/// <summary>
	/// The non-empty names of the chain: client, asset, project and team.
	/// A team request without a team name uses the parent's name.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<string> ContextParts()
	{
		// For a team request the parent itself is the team, so its name stands in when TeamName is
		// empty.
		string team = !String.IsNullOrEmpty(this.TeamName) ? this.TeamName : (String.Equals(this.ParentType, "Team", StringComparison.OrdinalIgnoreCase) ? this.ParentName : "");
		// Parts that are blank or whitespace are dropped, so the list may be empty; the order is
		// always client, asset, project, team.
		return new[] { this.ClientName, this.AssetName, this.ProjectName, team }
			.Where(p => !String.IsNullOrWhiteSpace(p)).ToArray();
	}

    /// <summary>
	/// The chain joined into one heading.
	/// </summary>
	public string ContextHeading()
	{
		return String.Join(ContextSeparator, this.ContextParts());
	}
	#endregion

	/// <summary>
	/// The same separator that AccessRequestAnswers uses to build PlaceLead.
	/// </summary>
	public const string ContextSeparator = " › ";
}

/// <summary>
/// The result of answering a request to join.
/// </summary>
public class RespondToAccessRequestResponse
{
    public bool Success { get; set; }
    public string ErrorMessage { get; set; }
    /// <summary>
    /// The stored status as its number.
    /// </summary>
    public int NewStatus { get; set; }

    /// <summary>
	/// enRole value of the stored row.
	/// </summary>
    public int NewRole { get; set; }
}

/// <summary>
/// One team and one project, paired for notifications.
/// </summary>
public readonly record struct PendingNotificationSeat(int ProjectId, int TeamId);
