/*
 * Holds a Display2 that menu items use to post error notifications. It must be assigned first.
 */
using Telbevex.Base.Objects;
using System.Windows;

namespace Telbevex.WpfInterop
{
    public static class Globals
    {
        public static Display2 Display;
    }
}
