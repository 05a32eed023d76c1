namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin
{
	/// <summary>
	/// Local view of a usage record returned by Admin_Select_DbStatusUsage.
	/// </summary>
	public sealed record DbStatusUsage(
		int ProjectId,
		string ProjectName,
		int AssetId,
		string AssetName,
		int ClientId,
		string ClientName,
		int Category,
		string CategoryName,
		int ProjectState,
		int ProjectFlags,
		string User,
		string Server,
		string Database);
}
