namespace Telbevex.Base.ClientSpecificSpecials.Zalvira;

/// <summary>
/// Shared constants for special features of certain client / project combinations.
/// </summary>
public static class Zalvira_Helpers {
    /// <summary>
    /// The same client is reached under two ids, one for each hosting.
    /// </summary>
    public const int Client_Zalvira_Azure = 15159;
    public const int Client_Zalvira_OnPrem = 10002;

    /// <summary>
    /// The trailing number in the name equals the project id.
    /// </summary>
    public const int Project_BELDEVIA_Enabler_16223 = 16223;

    public const string OnPremSqlServer = "onprem-sql.example";
}
