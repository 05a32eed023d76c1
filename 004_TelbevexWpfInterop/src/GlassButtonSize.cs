/*
 * Three size options, in order: Small, Medium and Large.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop
{
    public enum GlassButtonSize { Small, Medium, Large }
}
