/*
 * Declares a parameterless, void-returning delegate type for desktop callbacks.
 */
namespace Telbevex.Desktop
{
    public delegate void DelegateRefToFunction();
}
