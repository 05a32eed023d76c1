/*
 * Adds no members to Base_VM and serves as the window's binding context.
 */
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    public class Import_VM : Base_VM
    {
        public Import_VM() { }
    }
}
