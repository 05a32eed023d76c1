namespace Telbevex.Base.Rel;

/// <summary>
/// Typed reasons a request-by-code attempt can fail. The controller
/// maps each one to a user-facing message via <see cref="UserMessage"/>;
/// only the incorrect-code case is safe to surface verbatim, so every
/// other reason has its own neutral wording and never echoes what was
/// entered.
/// </summary>
public static class RequestAccessReasons
{
    /// <summary>
    /// Only three reasons get their own text; every other reason, including values added later,
    /// falls to the default message, so the entered code is never repeated back.
    /// </summary>
    public static string UserMessage(RequestAccessReason reason)
    {
        return reason switch
        {
            RequestAccessReason.CodeOnWrongObjectType
                => "That code isn't linked to a team or project. " +
                   "Ask the person who gave it to you to check it.",
            RequestAccessReason.RequesterNotAUser
                => "This account can't join a team. " +
                   "Contact your ActivityExchange administrator.",
            RequestAccessReason.WrongLength
                => "Codes are 8 digits for a team or 10 for a project.",
            _ // all other reasons share the same neutral wording
                => "That code wasn't recognised. " +
                   "Check it with the person who gave it to you."
        };
    }
}
