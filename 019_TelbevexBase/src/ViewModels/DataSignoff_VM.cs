/*
 * Holds one sign-off row for an idD and TeamAE_id pair, keeping the starting approval state next
 * to the current one so the two can be compared.
 */
namespace Telbevex.Base.ViewModels
{
    public class DataSignoff_VM : Base_VM
    {
        public int idD { get; set; }

        public int TeamAE_id { get; set; }

        /// <summary>
        /// A plain auto-property, so unlike IsEnabled in Base_VM, setting it raises no change
        /// notification.
        /// </summary>
        public bool IsApproved { get; set; }

        /// <summary>
        /// Recorded in constructor to determine delta on exit
        /// </summary>
        public bool OriginalApprovalValue { get; set; }

        public DataSignoff_VM(int idD, int TeamAE_id, bool isApproved) {
            this.idD = idD;
            this.TeamAE_id = TeamAE_id;
            this.IsApproved = isApproved;
            this.OriginalApprovalValue = isApproved;
        }
    }
}
