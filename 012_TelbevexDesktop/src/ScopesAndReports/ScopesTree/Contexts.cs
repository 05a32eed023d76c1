using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
    /// <summary>Which reporting environment the Scopes module is hosting.</summary>
    public enum Contexts { Scopes = 1, Reports = 2}
}
