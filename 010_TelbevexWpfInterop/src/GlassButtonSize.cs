/*
 * Three button size choices with explicit values 0, 1 and 2.
 */
namespace Telbevex.WpfInterop
{
    public enum GlassButtonSize
    {
        Small = 0,
        Medium = 1,
        Large = 2
    }
}
