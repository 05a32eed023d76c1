using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Material.Icons;
using Telbevex.Base.Objects;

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
            [AppIcon.ActivityComplete] = "ic_activity_complete_blue.png",
            [AppIcon.ActivityReturn] = "ic_activity_return_blue.png",
            [AppIcon.ActivityPerson] = "ic_activity_person_blue.png",
            [AppIcon.ActivityUrgent] = "ic_activity_urgent_blue.png",
            [AppIcon.ActivityDown] = "ic_activity_downarrow_blue.png",
            [AppIcon.ActivityTemplate] = "ic_activity_template_blue.png",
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
            ObjTypes.DataAtt => DataAtt.IconFor((DataAtt.DataTypes)c),
            ObjTypes.Unknown => AppIcon.FieldUnknown,
            ObjTypes.User => AppIcon.User,
            ObjTypes.ActivityTemplate => AppIcon.ActivityTemplate,
            ObjTypes.ActivityRuleset => AppIcon.ExecuteAuto,
            ObjTypes.ActivityInstance => AppIcon.Activity,
            ObjTypes.Client => AppIcon.Client,
            ObjTypes.Asset => AppIcon.Asset,
            ObjTypes.Project => AppIcon.Project,
            ObjTypes.Folder => AppIcon.Folder,
            ObjTypes.Team => Team.IconFor((Team.TeamTypes)b),         // derive the icon from the team subtype
            ObjTypes.PivotTree => AppIcon.PivotTree,
            ObjTypes.PivotTreeSavedReport => AppIcon.SavedReport,
            ObjTypes.PivotTreeSavedScope => AppIcon.SavedScope,
            _ => AppIcon.None,
        });

        /// <summary>Resolve a raw <c>DataAtt.DataTypes</c> value straight to its Material icon Kind. Used by editor rows that already know the data type.</summary>
        public static MaterialIconKind ForDataType(DataAtt.DataTypes dt) => KindFor(DataAtt.IconFor(dt));

        /// <summary>Resolve a <c>UserDrivenEvent.Category</c> to an <c>IconStyle</c>; rows of events that remove something get the error colour, others the accent.</summary>
        public static IconStyle ForUserEventCategory(UserDrivenEvent.Category cat)
        {
            // Unmapped categories resolve to HelpCircleOutline through KindFor, so the colour
            // choice below still applies to them.
            MaterialIconKind kind = KindFor(UserDrivenEvent.IconFor(cat));
            // Only these three categories take the "Error" brush key; every other category,
            // including any added later, stays on "Accent".
            bool isError = cat == UserDrivenEvent.Category.ActivityUnlinkedFromObject
                        || cat == UserDrivenEvent.Category.RemoveExecutionTeam
                        || cat == UserDrivenEvent.Category.PivotTreeDeleted;
            return IconStyle.Themed(kind, isError ? "Error" : "Accent");
        }

        /// <summary>
        /// Resolve a DB connection-string (X-Object) table + field to an
        /// IconStyle. Only the DAD v13 and v14 sources get per-table
        /// icons; every other source, and every unmapped table, gets the
        /// fallback icon.
        /// </summary>
        public static IconStyle ForXObj(DbConnInfo.Category src, int a, int b)
        {
            // Every source other than these two skips all the table checks and gets the
            // HelpCircleOutline fallback at the end, whatever a and b are.
            if (src == DbConnInfo.Category.DAD_v13
                || src == DbConnInfo.Category.DAD_v14)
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
            // This is also the result for a DAD v13 or v14 table that none of the checks above
            // matched.
            return IconStyle.Themed(MaterialIconKind.HelpCircleOutline, "Accent");
        }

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
                ObjTypes.DataAtt, ObjTypes.Unknown, ObjTypes.User, ObjTypes.ActivityTemplate,
                ObjTypes.ActivityRuleset,
                ObjTypes.ActivityInstance, ObjTypes.Client, ObjTypes.Asset, ObjTypes.Project, ObjTypes.Folder,
                ObjTypes.Team, ObjTypes.PivotTree, ObjTypes.PivotTreeSavedReport, ObjTypes.PivotTreeSavedScope })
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
                // Without this skip the audit would fail on every run, because None is never
                // put in the map.
                if (ic == AppIcon.None) continue;  // unspecified placeholder, not a real mapping gap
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
                [AppIcon.ActivityComplete]                  = MaterialIconKind.ClipboardCheckOutline,
                [AppIcon.ActivityReturn]                    = MaterialIconKind.ClipboardArrowLeftOutline,
                [AppIcon.ActivityPerson]                    = MaterialIconKind.ClipboardAccountOutline,
                [AppIcon.ActivityUrgent]                    = MaterialIconKind.ClipboardAlertOutline,
                [AppIcon.ActivityDown]                 = MaterialIconKind.ClipboardArrowDownOutline,
                [AppIcon.ActivityTemplate]                  = MaterialIconKind.ClipboardListOutline,
                [AppIcon.Project]                       = MaterialIconKind.BookOpenVariant,
                [AppIcon.Asset]                   = MaterialIconKind.ChartLine,
                [AppIcon.AssetOwner]                    = MaterialIconKind.Eye,
                [AppIcon.Client]                   = MaterialIconKind.Eye,
                [AppIcon.User]                 = MaterialIconKind.AccountOutline,
                [AppIcon.TeamInternal]                  = MaterialIconKind.AccountGroup,
                [AppIcon.TeamExternal]                      = MaterialIconKind.AccountMultipleOutline,
                [AppIcon.Folder]                      = MaterialIconKind.FormatListBulletedSquare,
                [AppIcon.FolderOpen]                    = MaterialIconKind.FormatListBulleted,
                [AppIcon.Database]                    = MaterialIconKind.DotsHorizontal,
                [AppIcon.PivotTree]                  = MaterialIconKind.Folder,
                [AppIcon.SavedReport]                   = MaterialIconKind.Animation,
                [AppIcon.SavedScope]                       = MaterialIconKind.Menu,
                [AppIcon.Filter]                    = MaterialIconKind.FolderCog,
                [AppIcon.Search]                   = MaterialIconKind.Menu,
                [AppIcon.DadComponent]                      = MaterialIconKind.ProgressCheck,
                [AppIcon.DadConnector]                      = MaterialIconKind.ShapeOutline,
                [AppIcon.DadView]                     = MaterialIconKind.Folder,
                [AppIcon.DadCable]                     = MaterialIconKind.ShapeOutline,
                [AppIcon.FieldText]                   = MaterialIconKind.FormatText,
                [AppIcon.FieldNumeric]                   = MaterialIconKind.NoteTextOutline,
                [AppIcon.FieldBoolean]                  = MaterialIconKind.TooltipTextOutline,
                [AppIcon.FieldDate]                    = MaterialIconKind.BriefcaseOutline,
                [AppIcon.FieldCurrency]                       = MaterialIconKind.Delete,
                [AppIcon.FieldPickList]                         = MaterialIconKind.FormatPaint,
                [AppIcon.FieldAttach]                        = MaterialIconKind.PencilOutline,
                [AppIcon.FieldGeo]                        = MaterialIconKind.MessageOutline,
                [AppIcon.FieldBarcode]                    = MaterialIconKind.ArchiveOutline,
                [AppIcon.FieldAttribute]                        = MaterialIconKind.TableLarge,
                [AppIcon.FieldHyperlink]                    = MaterialIconKind.Magnify,
                [AppIcon.FieldUnknown]             = MaterialIconKind.HelpCircleOutline,
                [AppIcon.Refresh]                   = MaterialIconKind.Receipt,
                [AppIcon.Rename]                   = MaterialIconKind.Refresh,
                [AppIcon.Grid]                  = MaterialIconKind.HammerWrench,
                [AppIcon.Paste]           = MaterialIconKind.ContentSaveEdit,
                [AppIcon.Copy]                = MaterialIconKind.ContentSave,
                [AppIcon.Cut]              = MaterialIconKind.ContentSaveAll,
                [AppIcon.Close]                      = MaterialIconKind.CloseCircleOutline,
                [AppIcon.Add]          = MaterialIconKind.PlayCircleOutline,
                [AppIcon.Minus]            = MaterialIconKind.Monitor,
                [AppIcon.Save]                   = MaterialIconKind.CubeOutline,
                [AppIcon.Delete]           = MaterialIconKind.Download,
                [AppIcon.NewFolder]        = MaterialIconKind.FormatListChecks,
                [AppIcon.Resequence]                      = MaterialIconKind.Sync,
                [AppIcon.Raise]                  = MaterialIconKind.ApplicationCog,
                [AppIcon.Execute]        = MaterialIconKind.Play,
                [AppIcon.ExecuteAuto]                    = MaterialIconKind.LockOutline,
                [AppIcon.ExportExcel]                 = MaterialIconKind.FilterOutline,
                [AppIcon.ExportPdf]                    = MaterialIconKind.FlagOutline,
                [AppIcon.Search2]            = MaterialIconKind.Menu,
                [AppIcon.Hyperlink]                       = MaterialIconKind.Magnify,
                [AppIcon.ArrowUp]                   = MaterialIconKind.Application,
                [AppIcon.ArrowDown]                = MaterialIconKind.AlphaUBox,
                [AppIcon.ArrowLeft]            = MaterialIconKind.AlphaXBox,
                [AppIcon.ArrowRight] = MaterialIconKind.Animation,
                [AppIcon.Comment]                   = MaterialIconKind.ContentCopy,
                [AppIcon.ReleaseCleared]                     = MaterialIconKind.ArrowRightBold,
                [AppIcon.AddUser]                  = MaterialIconKind.AccountPlus,
                [AppIcon.Linked]                    = MaterialIconKind.Magnify,
                [AppIcon.Unlinked]                     = MaterialIconKind.MagnifyClose,
                [AppIcon.Cog]         = MaterialIconKind.CommentOutline,
                [AppIcon.Inbox]                      = MaterialIconKind.Key,
                [AppIcon.Cloud]                   = MaterialIconKind.CodeBraces,
                [AppIcon.CloudComplete]                  = MaterialIconKind.CloudDownload,
                [AppIcon.Gps]                       = MaterialIconKind.Database,
                [AppIcon.Logout]                 = MaterialIconKind.Medal,
                [AppIcon.Edit]                    = MaterialIconKind.Phone,
                [AppIcon.Flag]                  = MaterialIconKind.FolderOpen,
                [AppIcon.Mail]                   = MaterialIconKind.FileDocument,
                [AppIcon.Mobile]                = MaterialIconKind.Cart,
                [AppIcon.Pc]                     = MaterialIconKind.OpenInNew,
                [AppIcon.Dashboard]                      = MaterialIconKind.ViewList,
                [AppIcon.ChartBar]                     = MaterialIconKind.ChartBox,
                [AppIcon.CheckboxChecked]                   = MaterialIconKind.CheckboxMarkedOutline,
                [AppIcon.CheckboxBlank]                      = MaterialIconKind.CheckboxBlankOutline,
                [AppIcon.CheckboxIndeterminate]                      = MaterialIconKind.MonitorAccount,
                [AppIcon.RadioChecked]                   = MaterialIconKind.RadioboxMarked,
                [AppIcon.RadioBlank]                   = MaterialIconKind.RadioboxBlank,
                [AppIcon.AlarmOverdue]                = MaterialIconKind.ClockOutline,
                [AppIcon.Denied]                     = MaterialIconKind.Cloud,
                [AppIcon.View]                       = MaterialIconKind.FilePdfBox,
                [AppIcon.FolderView]                    = MaterialIconKind.FormSelect,
                [AppIcon.Download]                   = MaterialIconKind.Factory,
                [AppIcon.Upload]                    = MaterialIconKind.VectorSquare,
                [AppIcon.NewReport]                    = MaterialIconKind.Filter,
                [AppIcon.OpenReport]                      = MaterialIconKind.FileTree,
                [AppIcon.PackageAdd]                   = MaterialIconKind.Palette,
                [AppIcon.VectorLink]                 = MaterialIconKind.ViewDashboard,
                [AppIcon.SelectNone]                    = MaterialIconKind.School,
                [AppIcon.AccountSettings]                   = MaterialIconKind.AccountCircle,
                [AppIcon.ReportTeamBreakdown]                     = MaterialIconKind.AccountMultiple,
                [AppIcon.ReportStatusOverview]                  = MaterialIconKind.ChartLine,
                [AppIcon.ReportProgress]                     = MaterialIconKind.ChartDonut,
                [AppIcon.ReportSchedule]                     = MaterialIconKind.Bug,
                [AppIcon.ReportAlerts]                     = MaterialIconKind.Alarm,
                [AppIcon.ReportSpreadsheet]                     = MaterialIconKind.FileTableBoxOutline,
                [AppIcon.ReportTimeline]                     = MaterialIconKind.ChartArc,
                [AppIcon.ReportDefault]                     = MaterialIconKind.FileImage,
            };
        }
    }
}
