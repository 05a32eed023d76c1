namespace Telbevex.Base.Business;

/// <summary>
/// Which ad-hoc template scope is selected: none, the project's, or the team's.
/// </summary>
public enum AdhocTemplateScope {
   /// <summary>
   /// No template scope is currently selected.
   /// </summary>
   None,
   Project,
   Team,
}
