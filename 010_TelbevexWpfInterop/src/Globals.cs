namespace Telbevex.WpfInterop
{
    /// <summary>
    /// Display must be assigned before any menu item reports an error, since it is used without a
    /// null check.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Used to display messages to the user.
        /// </summary>
        public static Display2 Display;


    }
}
