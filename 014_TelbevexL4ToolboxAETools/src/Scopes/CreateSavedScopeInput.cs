namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

/// <summary>Input for creating a saved scope under a parent folder.</summary>
public sealed record CreateSavedScopeInput( int ParentFolderId, bool WriteToDatabase );
