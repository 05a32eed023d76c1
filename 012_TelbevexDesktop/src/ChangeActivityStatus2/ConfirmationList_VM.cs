using Telbevex.WpfInterop;
using Telbevex.Base.Objects;


namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    /// View Model for the collection of activities being confirmed
    /// </summary>
    public class ConfirmationList_VM 
    {
        /// <summary>
        /// Holds no state yet.
        /// </summary>
        public ConfirmationList_VM()
        {
        }
    }
}
