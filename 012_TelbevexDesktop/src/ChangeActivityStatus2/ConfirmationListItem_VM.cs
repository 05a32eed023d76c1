using System.Windows.Media;
using Telbevex.WpfInterop;
using Telbevex.Base;
using Ude = Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    /// View Model for a single activity item in the confirmation list
    /// </summary>
    public class ConfirmationListItem_VM 
    {
        /// <summary>
        /// Name reads D from this instance, so it must be set before Name is read.
        /// </summary>
        public ActivityInstance _ai {get;set;}

        public ImageSource? Icon1 { get; set; }

        public ImageSource? Icon2 { get; set; }

        public string Name
        {
            get { return _ai.D; }
        }

        /// <summary>
        /// The instance is held and not copied; the icons are left null until they are set.
        /// </summary>
        public ConfirmationListItem_VM(ActivityInstance ai)
        {
            _ai = ai;
        }
    }
}
