/*
 * Every field, the test date included, is kept as a string, so nothing is parsed or converted
 * here, and a missing value stays null.
 */
namespace Telbevex.Ext.ADO.ClientSpecificSpecials.ZALVITIA
{
    /// <summary>
    /// One row of spAPI_PowerBiProgress, as ProgressReporting.FetchPowerBIResults reads it.
    /// </summary>
    public class PowerBIProgressModel
    {
        public string Name { get; set; }
        public string Tested_By { get; set; }
        public string Test_Date { get; set; }
        public string Tested { get; set; }
        public string Test_Comments { get; set; }
        public string Interface_Test_Sheet { get; set; }
        public string Hierarchy_PCS_Team { get; set; }
        public string SubSystem { get; set; }
    }
}
