/*
 * Holds a type name and a user description as two settable strings, with no behaviour of its own.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus
{
    public class QualificationDisplayItem
    {
        public string TypeName { get; set; }
        public string UserDescription { get; set; }
    }
}
