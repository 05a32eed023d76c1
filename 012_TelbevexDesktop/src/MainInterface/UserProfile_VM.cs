/*
 * Empty view model with no state or behaviour beyond Base_VM.
 */
using Telbevex.WpfInterop;
using System.Runtime.CompilerServices;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.MainInterface
{
    public class UserProfile_VM : Base_VM
    {
        public UserProfile_VM()
        {
        }
    }
}
