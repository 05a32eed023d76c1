using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Material.Icons;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dashboards;

namespace Telbevex.WpfInterop.Icons
{
    /// <summary>
    /// Resolves Telbevex object kinds / subtypes to a Material icon Kind + the
    /// brush resource key to use as its Foreground.
    /// </summary>
    public static class IconCatalog
    {
        /// <summary>Resolve an <c>AppIcon</c> to its Material <c>Kind</c>. Unmapped icons fall back to <c>MaterialIconKind.HelpCircleOutline</c>.</summary>
        public static MaterialIconKind KindFor(AppIcon icon) =>
            _appIcon.TryGetValue(icon, out var k) ? k : MaterialIconKind.HelpCircleOutline;

        /// <summary>Resolve an <c>AppIcon</c> to an <c>IconStyle</c> with the theme accent brush.</summary>
        public static IconStyle For(AppIcon icon) => IconStyle.Themed(KindFor(icon), "Accent");

        /// <summary>Resolve an <c>AppIcon</c> to its <c>ic_*.png</c> name for exports, or null if unmapped.</summary>
        public static string? PngFor(AppIcon icon) =>
            _appIconPng.TryGetValue(icon, out var p) ? p : null;

        // PNG names carry the color as _<color> so the export writer can
        // pick any of 9 color-suffixed PNGs per icon. Unmapped icons
        // fall back to ic_activity on export.
        private static readonly Dictionary<AppIcon, string> _appIconPng = new()
        {
            [AppIcon.Activity] = "ic_activity_blue.png",
            [AppIcon.Complete] = "ic_activity_complete_blue.png",
            [AppIcon.Return] = "ic_activity_return_blue.png",
            [AppIcon.Person] = "ic_activity_person_blue.png",
            [AppIcon.Urgent] = "ic_activity_urgent_blue.png",
            [AppIcon.DownArrow] = "ic_activity_downarrow_blue.png",
            [AppIcon.Template] = "ic_activity_template_blue.png",
        };

        /// <summary>
        /// Export-time PNG resolver that honours the colour the user
        /// picked. Input <paramref name="r"/>/<paramref name="g"/>/<paramref name="b"/>
        /// is matched against the 9-colour palette (grey, black, lime,
        /// blue, green, slate, orange, red, gold); each maps to a PNG
        /// suffix. Colours not in the palette fall back to _blue.
        /// </summary>
        public static string ExportPngFor(AppIcon icon, byte r, byte g, byte b)
        {
            // PngFor returns null for any icon outside the seven clipboard entries, so every other
            // icon exports under the ic_activity bare name. The fallback already carries a colour
            // suffix so the strip step below treats it like a mapped name.
            string baseName = PngFor(icon) ?? "ic_activity_blue.png";
            // Strip the trailing _<colour>.png to get the icon's bare
            // name; rebuild with the colour the user picked.
            int lastUnderscore = baseName.LastIndexOf('_');
            // Cutting at the last underscore assumes the colour is always the final segment;
            // "ic_activity_complete_blue.png" gives "ic_activity_complete". The check is greater
            // than zero, so a name with no underscore, or one only at index 0, falls back to
            // dropping ".png" instead.
            string bareName = lastUnderscore > 0 ? baseName.Substring(0, lastUnderscore) : baseName.Replace(".png", "");

            // Matching is exact on all three bytes, so a colour one step off a palette entry gets
            // _blue. Adding a colour here needs a matching set of PNG files, or the export names a
            // file that does not exist.
            string colorSuffix = (r, g, b) switch
            {
                (0x80, 0x80, 0x80) => "_grey",
                (0x00, 0x00, 0x00) => "_black",
                (0x8B, 0xC3, 0x4A) => "_lime",
                (0x00, 0x6B, 0xBB) => "_blue",
                (0x00, 0x4D, 0x1C) => "_green",
                (0x60, 0x7D, 0x8B) => "_slate",
                (0xFF, 0x6E, 0x00) => "_orange",
                (0xFF, 0x00, 0x00) => "_red",
                (0xFF, 0xD7, 0x00) => "_gold",
                _ => "_blue",
            };

            // For example, Urgent with 0xFF, 0x6E, 0x00 gives "ic_activity_urgent_orange.png".
            return $"{bareName}{colorSuffix}.png";
        }

        // ------------------------------------------------------------
        // Type-based resolvers; kept here so every consumer can call
        // IconCatalog.ForObjType(...) without reimplementing the switch.
        // ------------------------------------------------------------

        /// <summary>Resolve an <c>ObjTypes</c> + optional subtype to an <c>IconStyle</c>.</summary>
        public static IconStyle ForObjType(ObjTypes type, int b = 0, int c = 0) => For(type switch
        {
            ObjTypes.DataAttribute => DataAtt.IconFor((DataAtt.DataTypes)c),
            ObjTypes.Tabview => AppIcon.BadgeProgress,
            ObjTypes.Account => AppIcon.Principal,
            ObjTypes.Level => AppIcon.Template,
            ObjTypes.Plan => AppIcon.Record,
            ObjTypes.BaseState => AppIcon.Record,
            ObjTypes.BasePlanTemplate => AppIcon.Bookmark,
            ObjTypes.Base => AppIcon.Activity,
            ObjTypes.Company => AppIcon.Teacher,
            ObjTypes.ResTag => AppIcon.Student,
            ObjTypes.Permission => AppIcon.HUD,
            ObjTypes.ConnectionStrings => AppIcon.Plan,
            ObjTypes.Team => Team.IconFor((Team.TeamTypes)b),         // derive the icon from the team subtype
            ObjTypes.Chart => AppIcon.OtherBar,
            ObjTypes.Subscription => AppIcon.Tabview,
            ObjTypes.ClassDiary => AppIcon.Tab,
            _ => AppIcon.Unknown,
        });

        /// <summary>Resolve a raw <c>DataAtt.DataTypes</c> value straight to its Material icon Kind. Used by editor rows that already know the data type.</summary>
        public static MaterialIconKind ForDataType(DataAtt.DataTypes dt) => KindFor(DataAtt.IconFor(dt));

        /// <summary>Resolve a <c>UserDrivenEvent.Category</c> to an <c>IconStyle</c>; alarm/error rows get the error colour, others the accent.</summary>
        public static IconStyle ForUserEventCategory(UserDrivenEvent.Category cat)
        {
            // Unmapped categories resolve to HelpCircleOutline through KindFor, so the colour
            // choice below still applies to them.
            MaterialIconKind kind = KindFor(UserDrivenEvent.IconFor(cat));
            // Only these three categories take the "Error" brush key; every other category,
            // including any added later, stays on "Accent".
            bool isError = cat == UserDrivenEvent.Category.Alarm
                        || cat == UserDrivenEvent.Category.Error
                        || cat == UserDrivenEvent.Category.ErrorConsole;
            return IconStyle.Themed(kind, isError ? "Error" : "Accent");
        }

        /// <summary>
        /// Resolve a DB connection-string (X-Object) table + field to an
        /// IconStyle. Only the studio and hosting sources get per-table
        /// icons; every other source, and every unmapped table, gets the
        /// fallback icon.
        /// </summary>
        public static IconStyle ForXObj(DbConnInfo.Category src, int a, int b)
        {
            // Every source other than these two skips all the table checks and gets the
            // HelpCircleOutline fallback at the end, whatever a and b are.
            if (src == DbConnInfo.Category.ActStudio
                || src == DbConnInfo.Category.ActHosting)
            {
                // The numbers compared against a and b are used as plain values; a table number
                // that matches none of these checks falls through to the fallback.
                if (a == 27) return IconStyle.Themed(MaterialIconKind.TableLarge, "Accent");
                if (a == 9)  return IconStyle.Themed(MaterialIconKind.ProgressCheck, "Accent");
                if (a == 10) return IconStyle.Themed(MaterialIconKind.ShapeOutline, "Accent");
                if (a == 69) return IconStyle.Themed(MaterialIconKind.FolderCog, "Accent");

                // Table 14 is the only one whose icon also depends on b; the colours here are
                // fixed RGB values, so they ignore the theme brushes.
                if (a == 14)
                {
                    // Values 1053, 1330, 1434, 1466, 1317 and 1444 reuse the gold, red and green
                    // triples from the export palette. Any other b keeps the list icon with the
                    // accent brush, apart from 1819, which gets a dashboard icon.
                    IconStyle core = b switch
                    {
                        1053 => IconStyle.Coloured(MaterialIconKind.FormatListBulletedSquare,            System.Windows.Media.Color.FromRgb(0xFF, 0xD7, 0x00)),
                        1330 or 1434 or 1466 => IconStyle.Coloured(MaterialIconKind.FormatListBulletedSquare, System.Windows.Media.Color.FromRgb(0xFF, 0x00, 0x00)),
                        1317 or 1444 => IconStyle.Coloured(MaterialIconKind.FormatListBulletedSquare,    System.Windows.Media.Color.FromRgb(0x00, 0x4D, 0x1C)),
                        1819 => IconStyle.Themed(MaterialIconKind.ViewDashboardOutline, "Accent"),
                        _    => IconStyle.Themed(MaterialIconKind.FormatListBulletedSquare, "Accent"),
                    };
                    return core;
                }

                // Table 59 always shows a folder; only the three listed b values switch it from
                // the accent brush to fixed black.
                if (a == 59)
                {
                    bool isActivityState = b == 1295 || b == 1342 || b == 1278;
                    return isActivityState
                        ? IconStyle.Coloured(MaterialIconKind.Folder, System.Windows.Media.Colors.Black)
                        : IconStyle.Themed(MaterialIconKind.Folder, "Accent");
                }
            }
            // This is also the result for a studio or hosting table that none of the checks above
            // matched.
            return IconStyle.Themed(MaterialIconKind.HelpCircleOutline, "Accent");
        }

        /// <summary>Resolve a <c>DashboardTile.ChartTypes</c> to its Material icon Kind. Used by the analytics chart tiles.</summary>
        public static MaterialIconKind ForChartType(DashboardTile.ChartTypes c) => KindFor(DashboardTile.IconFor(c));

        // ------------------------------------------------------------
        // Coverage auditor — used by tests / smoke harness to surface
        // any Telbevex entity that resolves to the default Kind.
        // ------------------------------------------------------------
        /// <summary>Lightweight coverage audit. Iterates every top-level ObjTypes / DataAttTypes case + the AppIcon dictionary, throwing if the helper returns the default Kind for any entry. Useful as a smoke test or a pre-release sanity check.</summary>
        public static void Validate()
        {
            // Every gap is gathered first so one exception lists them all, rather than stopping at
            // the first.
            var failures = new List<string>();

            // This list is kept by hand and must follow the ForObjType switch; a type added there
            // but not here is never audited.
            foreach (var t in new[] {
                ObjTypes.DataAttribute, ObjTypes.Tabview, ObjTypes.Account, ObjTypes.Level,
                ObjTypes.Plan, ObjTypes.BaseState, ObjTypes.BasePlanTemplate,
                ObjTypes.Base, ObjTypes.Company, ObjTypes.ResTag, ObjTypes.Permission, ObjTypes.ConnectionStrings,
                ObjTypes.Team, ObjTypes.Chart, ObjTypes.Subscription, ObjTypes.ClassDiary })
            {
                // Only the Kind is checked; the subtype arguments stay 0, so Team and
                // DataAttribute are audited for subtype 0 alone. Unmapped entries resolve to
                // HelpCircleOutline, not default, so this check does not catch them.
                if (ForObjType(t).Kind == default)
                    failures.Add($"ForObjType({t}) resolved to default Kind");
            }

            // Every DataTypes value is audited, unlike the hand-kept ObjTypes list above.
            foreach (DataAtt.DataTypes dt in Enum.GetValues<DataAtt.DataTypes>())
            {
                // ForDataType goes through KindFor, whose fallback is HelpCircleOutline, so this
                // only fails when a mapping names the default Kind itself.
                if (ForDataType(dt) == default)
                    failures.Add($"ForDataType({dt}) resolved to default Kind");
            }

            // AppIcon 0 is the unspecified placeholder; it is exempt from
            // the mapping requirement so Validate() doesn't always fail.
            foreach (AppIcon ic in Enum.GetValues<AppIcon>())
            {
                // Without this skip the audit would fail on every run, because Unknown is never
                // put in the map.
                if (ic == AppIcon.Unknown) continue;  // unspecified placeholder, not a real mapping gap
                // Reading the dictionary directly, not KindFor, is what lets this loop catch a
                // missing entry that KindFor would hide behind its fallback.
                if (!_appIcon.TryGetValue(ic, out var k) || k == default)
                    failures.Add($"AppIcon.{ic} not in _appIcon map (missing or default Kind)");
            }

            // Nothing is thrown on success, so a clean run returns with no result.
            if (failures.Count > 0)
                throw new InvalidOperationException("IconCatalog.Validate failed:\n" + string.Join("\n", failures));
        }

        // ------------------------------------------------------------
        // Mapping table.
        // ------------------------------------------------------------
        private static readonly Dictionary<AppIcon, MaterialIconKind> _appIcon;

        /// <summary>
        /// The map is built once on first use of the class; KindFor and Validate read it only after
        /// this runs.
        /// </summary>
        static IconCatalog()
        {
            // Several AppIcon values share one Kind, such as Menu, Magnify and ShapeOutline. Only
            // a missing entry or a default Kind is reported, so duplicates pass Validate.
            _appIcon = new Dictionary<AppIcon, MaterialIconKind>
            {
                [AppIcon.Activity]                  = MaterialIconKind.ClipboardTextOutline,
                [AppIcon.Complete]                  = MaterialIconKind.ClipboardCheckOutline,
                [AppIcon.Return]                    = MaterialIconKind.ClipboardArrowLeftOutline,
                [AppIcon.Person]                    = MaterialIconKind.ClipboardAccountOutline,
                [AppIcon.Urgent]                    = MaterialIconKind.ClipboardAlertOutline,
                [AppIcon.DownArrow]                 = MaterialIconKind.ClipboardArrowDownOutline,
                [AppIcon.Template]                  = MaterialIconKind.ClipboardListOutline,
                [AppIcon.HUD]                       = MaterialIconKind.BookOpenVariant,
                [AppIcon.Student]                   = MaterialIconKind.ChartLine,
                [AppIcon.Parent]                    = MaterialIconKind.Eye,
                [AppIcon.Teacher]                   = MaterialIconKind.Eye,
                [AppIcon.Principal]                 = MaterialIconKind.AccountOutline,
                [AppIcon.Bookmark]                  = MaterialIconKind.AccountGroup,
                [AppIcon.Full]                      = MaterialIconKind.AccountMultipleOutline,
                [AppIcon.Plan]                      = MaterialIconKind.FormatListBulletedSquare,
                [AppIcon.Folder]                    = MaterialIconKind.FormatListBulleted,
                [AppIcon.TopBar]                    = MaterialIconKind.DotsHorizontal,
                [AppIcon.OtherBar]                  = MaterialIconKind.Folder,
                [AppIcon.Tabview]                   = MaterialIconKind.Animation,
                [AppIcon.Tab]                       = MaterialIconKind.Menu,
                [AppIcon.Action]                    = MaterialIconKind.FolderCog,
                [AppIcon.Forward]                   = MaterialIconKind.Menu,
                [AppIcon.Back]                      = MaterialIconKind.ProgressCheck,
                [AppIcon.Grid]                      = MaterialIconKind.ShapeOutline,
                [AppIcon.Inset]                     = MaterialIconKind.Folder,
                [AppIcon.Embed]                     = MaterialIconKind.ShapeOutline,
                [AppIcon.Account]                   = MaterialIconKind.FormatText,
                [AppIcon.Manager]                   = MaterialIconKind.NoteTextOutline,
                [AppIcon.Checkbox]                  = MaterialIconKind.TooltipTextOutline,
                [AppIcon.MoreCS]                    = MaterialIconKind.BriefcaseOutline,
                [AppIcon.PCR]                       = MaterialIconKind.Delete,
                [AppIcon.C]                         = MaterialIconKind.FormatPaint,
                [AppIcon.CR]                        = MaterialIconKind.PencilOutline,
                [AppIcon.If]                        = MaterialIconKind.MessageOutline,
                [AppIcon.Branch]                    = MaterialIconKind.ArchiveOutline,
                [AppIcon.CX]                        = MaterialIconKind.TableLarge,
                [AppIcon.Inputs]                    = MaterialIconKind.Magnify,
                [AppIcon.BadgeProgress]             = MaterialIconKind.HelpCircleOutline,
                [AppIcon.MenuBar]                   = MaterialIconKind.Receipt,
                [AppIcon.SortAsc]                   = MaterialIconKind.Refresh,
                [AppIcon.SortDesc]                  = MaterialIconKind.HammerWrench,
                [AppIcon.FilterActiveAll]           = MaterialIconKind.ContentSaveEdit,
                [AppIcon.MenuButton]                = MaterialIconKind.ContentSave,
                [AppIcon.FilterActive]              = MaterialIconKind.ContentSaveAll,
                [AppIcon.Data]                      = MaterialIconKind.CloseCircleOutline,
                [AppIcon.ToggleLeftSquare]          = MaterialIconKind.PlayCircleOutline,
                [AppIcon.AnalyticsChart]            = MaterialIconKind.Monitor,
                [AppIcon.OTAFile]                   = MaterialIconKind.CubeOutline,
                [AppIcon.TablecellsClose]           = MaterialIconKind.Download,
                [AppIcon.DataFileManagement]        = MaterialIconKind.FormatListChecks,
                [AppIcon.XOBJ]                      = MaterialIconKind.Sync,
                [AppIcon.Authored]                  = MaterialIconKind.ApplicationCog,
                [AppIcon.TemplateManagement]        = MaterialIconKind.Play,
                [AppIcon.Record]                    = MaterialIconKind.LockOutline,
                [AppIcon.Workspace]                 = MaterialIconKind.FilterOutline,
                [AppIcon.Widget]                    = MaterialIconKind.FlagOutline,
                [AppIcon.TemplateEditor]            = MaterialIconKind.Menu,
                [AppIcon.Web]                       = MaterialIconKind.Magnify,
                [AppIcon.Browser]                   = MaterialIconKind.Application,
                [AppIcon.FormEditor]                = MaterialIconKind.AlphaUBox,
                [AppIcon.FormEditorFill]            = MaterialIconKind.AlphaXBox,
                [AppIcon.ActivityUserDrivenHappenings] = MaterialIconKind.Animation,
                [AppIcon.Library]                   = MaterialIconKind.ContentCopy,
                [AppIcon.Local]                     = MaterialIconKind.ArrowRightBold,
                [AppIcon.Download]                  = MaterialIconKind.AccountPlus,
                [AppIcon.Search]                    = MaterialIconKind.Magnify,
                [AppIcon.Tools]                     = MaterialIconKind.MagnifyClose,
                [AppIcon.WrenchScrewdriver]         = MaterialIconKind.CommentOutline,
                [AppIcon.Form]                      = MaterialIconKind.Key,
                [AppIcon.TextDoc]                   = MaterialIconKind.CodeBraces,
                [AppIcon.WhatsNew]                  = MaterialIconKind.CloudDownload,
                [AppIcon.U3D]                       = MaterialIconKind.Database,
                [AppIcon.Authoring]                 = MaterialIconKind.Medal,
                [AppIcon.Review]                    = MaterialIconKind.Phone,
                [AppIcon.Library2]                  = MaterialIconKind.FolderOpen,
                [AppIcon.Runtime]                   = MaterialIconKind.FileDocument,
                [AppIcon.Brightness]                = MaterialIconKind.Cart,
                [AppIcon.Sound]                     = MaterialIconKind.OpenInNew,
                [AppIcon.Bell]                      = MaterialIconKind.ViewList,
                [AppIcon.Clear]                     = MaterialIconKind.ChartBox,
                [AppIcon.Message]                   = MaterialIconKind.CheckboxMarkedOutline,
                [AppIcon.Send]                      = MaterialIconKind.CheckboxBlankOutline,
                [AppIcon.MOTD]                      = MaterialIconKind.MonitorAccount,
                [AppIcon.Border1]                   = MaterialIconKind.RadioboxMarked,
                [AppIcon.Border0]                   = MaterialIconKind.RadioboxBlank,
                [AppIcon.BorderLine]                = MaterialIconKind.ClockOutline,
                [AppIcon.Cloud]                     = MaterialIconKind.Cloud,
                [AppIcon.Pdf]                       = MaterialIconKind.FilePdfBox,
                [AppIcon.Select]                    = MaterialIconKind.FormSelect,
                [AppIcon.Factory]                   = MaterialIconKind.Factory,
                [AppIcon.Vector]                    = MaterialIconKind.VectorSquare,
                [AppIcon.Filter]                    = MaterialIconKind.Filter,
                [AppIcon.Tree]                      = MaterialIconKind.FileTree,
                [AppIcon.Palette]                   = MaterialIconKind.Palette,
                [AppIcon.Dashboard]                 = MaterialIconKind.ViewDashboard,
                [AppIcon.School]                    = MaterialIconKind.School,
                [AppIcon.Profile]                   = MaterialIconKind.AccountCircle,
                [AppIcon.Users]                     = MaterialIconKind.AccountMultiple,
                [AppIcon.Progress]                  = MaterialIconKind.ChartLine,
                [AppIcon.Donut]                     = MaterialIconKind.ChartDonut,
                [AppIcon.Debug]                     = MaterialIconKind.Bug,
                [AppIcon.Alarm]                     = MaterialIconKind.Alarm,
                [AppIcon.Table]                     = MaterialIconKind.FileTableBoxOutline,
                [AppIcon.Gauge]                     = MaterialIconKind.ChartArc,
                [AppIcon.Image]                     = MaterialIconKind.FileImage,
            };
        }
    }
}
