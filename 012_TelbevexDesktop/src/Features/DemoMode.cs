using Telbevex.Base.Objects;
using System;
using System.Linq;
using System.Windows.Media;

namespace Telbevex.Desktop.Features
{
    /// <summary>
    /// A filtered view mode, enabled by launching with "--demo".
    /// While active, only demo projects may be listed (<see cref="ShouldList"/>).
    /// </summary>
    public static class DemoMode
    {
        /// <summary>The launch switch. Compared case-insensitively.</summary>
        public const string Switch = "--demo";

        /// <summary>The badge text used while active.</summary>
        public const string Badge = "DEMO";

        /// <summary>Whether this launch is a DEMO launch.</summary>
        public static bool IsActive { get; set; }

        /// <summary>True when the process arguments asked for DEMO mode.</summary>
        public static bool RequestedBy(string[] args) =>
            args != null && args.Any(a => string.Equals(a, Switch, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Whether a project may be listed/picked. While inactive everything may be listed; while
        /// active only projects in the demo state that are flagged
        /// <see cref="Project.SpecialProjectFlags.IsPlatformV2"/> are. False on a null project.
        /// </summary>
        public static bool ShouldList(Project project)
        {
            // While inactive, every project is listed, including null ones.
            if (!IsActive) return true;
            if (project == null) return false;

            // Both the demo state and the v2 flag must match. A v2 project in any other state is
            // not listed.
            bool isDemoState = project.B == (int)Project.ProjectStates.Demo;
            bool isPlatformV2 = ((Project.SpecialProjectFlags)project.C).HasFlag(Project.SpecialProjectFlags.IsPlatformV2);

            return isDemoState && isPlatformV2;
        }

        /// <summary>The badge color.</summary>
        public static Color Color => Color.FromRgb(0x1B, 0x5E, 0x20);
    }
}
