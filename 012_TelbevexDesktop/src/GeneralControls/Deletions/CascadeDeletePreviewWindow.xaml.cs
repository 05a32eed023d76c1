/*
 * Shows a read-only preview of cascade deletes already computed as CascadeDeletePlanResult values,
 * one per target object. LoadMany fills the header, then takes one of two paths. If any plan is
 * refused, it shows a red banner with the reasons and hides the delete button. Otherwise it shows
 * a green banner, flattens every target's actions into Row objects bound to dgPlan, and totals
 * them. The window only records the user's choice in Proceed and DialogResult; deleting is left to
 * the caller.
 */
using Telbevex.L4.Toolbox.Telbevex;
using CustomChromeLibrary;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Deletions;

namespace Telbevex.Desktop.GeneralControls.Deletions
{
    /// <summary>
    /// Cascade-delete preview. If the delete is allowed, it lists the actions the delete would perform and their totals.
    /// If it is refused, it shows why. Nothing is deleted here; the caller acts on <see cref="Proceed"/>.
    /// </summary>
    public partial class CascadeDeletePreviewWindow : CustomChromeWindow
    {
        /// <summary>Whether the user went on to delete (the window's DialogResult is also set).</summary>
        public bool Proceed { get; private set; }

        /// <summary>
        /// Grid rows are only added, never cleared here, so calling LoadMany again appends to the
        /// rows already shown.
        /// </summary>
        private readonly ObservableCollection<Row> _rows = new();

        public CascadeDeletePreviewWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            dgPlan.ItemsSource = _rows;
        }

        /// <summary>One object's precomputed deletion plan — the verdict plus its ordered action rows.</summary>
        public sealed record TargetPlan(int ObjId, int Role, string TypeName, string Description, CascadeDeletePlanResult Plan);

        /// <summary>Single-target convenience; see <see cref="LoadMany"/>.</summary>
        public void Load(int objId, int role, string typeName, string description, CascadeDeletePlanResult plan)
            => LoadMany([new TargetPlan(objId, role, typeName, description, plan)]);

        /// <summary>Renders one or more pre-computed plans into the same grid. With more than one target, the Root
        /// column shows which root each action belongs to. Nothing is removed until OK.</summary>
        public void LoadMany(System.Collections.Generic.IReadOnlyList<TargetPlan> targets)
        {
            bool multi = targets.Count > 1;
            // Only the first target's role is shown. With zero targets it falls back to 0, which
            // RoleLabel prints as "role 0".
            int role = targets.Count > 0 ? targets[0].Role : 0;

            txtHeader.Text = "Delete preview";
            // One target shows its type, name and id, and zero targets show an empty line. Several
            // targets show the count plus up to six names, with an ellipsis when there are more;
            // for example, 8 targets list 6 names followed by ", …".
            txtSubHeader.Text = !multi
                ? (targets.Count == 1 ? $"{targets[0].TypeName} \"{Name(targets[0])}\"   ·   #{targets[0].ObjId}   ·   cascade role: {RoleLabel(role)}" : "")
                : $"{targets.Count} items   ·   cascade role: {RoleLabel(role)}   ·   {string.Join(", ", targets.Take(6).Select(t => Name(t)))}{(targets.Count > 6 ? ", …" : "")}";
            colRoot.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;

            // A single refusal blocks the whole batch: even if other targets are allowed, no rows
            // are listed and only a Close button remains.
            var refused = targets.Where(t => !t.Plan.Allowed).ToList();
            if (refused.Count > 0)
            {
                string lines = string.Join("\n", refused.Select(t => $"• {t.TypeName} \"{Name(t)}\": {t.Plan.RefusalReason}"));
                // The "cannot be deleted" prefix appears only with several targets; a single
                // target shows just its reason line.
                SetBanner(false, (multi ? $"{refused.Count} of {targets.Count} item(s) cannot be deleted — resolve these first:\n" : "") + lines);
                txtCounts.Text = "Nothing would be deleted.";
                txtNote.Visibility = Visibility.Collapsed;
                btnDelete.Visibility = Visibility.Collapsed;
                btnCancel.Content = "Close";
                return;
            }

            SetBanner(true, multi
                ? $"All {targets.Count} item(s) can be deleted. Review what will be removed, then confirm."
                : "This delete is allowed. Review what will be removed, then confirm.");

            // step counts explicit actions across all targets, so numbering continues from one
            // root to the next. Implicit rows show a dash and do not advance it; for example,
            // delete-obj, an implicit link and a delete link get 1, —, 2.
            int step = 0, objectsTotal = 0, relsTotal = 0, implicitTotal = 0;
            foreach (var target in targets)
            {
                string rootLabel = $"{target.TypeName} #{target.ObjId}";
                foreach (var a in target.Plan.Actions)
                {
                    bool deleteObj = a.Verb == "delete-obj";
                    bool implicitRow = a.ImplicitViaObjDelete;
                    _rows.Add(new Row
                    {
                        Root = rootLabel,
                        StepText = implicitRow ? "—" : (++step).ToString(),
                        Action = deleteObj ? "Delete object" : (implicitRow ? "Link (auto)" : "Delete link"),
                        Type = a.TypeName,
                        IdText = $"#{a.TargetId}",
                        Detail = a.Description ?? string.Empty,
                        Implicit = implicitRow,
                        Tooltip = deleteObj
                            ? "spDeleteObj — also removes this object's data records and its outbound links."
                            : (implicitRow ? "Cleared automatically by its parent object's deletion (spDeleteObj removes every link where the object is the parent)." : "spDeleteRel — removes this single relationship row."),
                    });
                }
                // Object and relationship totals come from the plan's own counts, not from
                // counting rows, while the implicit total is counted from the action rows.
                objectsTotal += target.Plan.ObjectsToDelete;
                relsTotal += target.Plan.RelationshipsToDelete;
                implicitTotal += target.Plan.Actions.Count(a => a.ImplicitViaObjDelete);
            }
            string summary = $"Will remove {objectsTotal} object(s) and {relsTotal} relationship(s).";
            // The implicit note is added only when at least one link is cleared through its
            // parent's deletion.
            if (implicitTotal > 0)
                summary += $"  ({implicitTotal} relationship(s) cleared automatically with their parent object.)";
            txtCounts.Text = summary;
        }

        /// <summary>
        /// Falls back to "#id" when the description is null, empty or whitespace.
        /// </summary>
        private static string Name(TargetPlan t) => !string.IsNullOrWhiteSpace(t.Description) ? t.Description! : $"#{t.ObjId}";

        private void SetBanner(bool allowed, string text)
        {
            txtBanner.Text = text;
            if (allowed)
            {
                banner.Background = Themes.ThemeManager.Brush("SuccessSoft");
                banner.BorderBrush = Themes.ThemeManager.Brush("SuccessBorder");
                bannerIcon.Kind = Material.Icons.MaterialIconKind.CheckCircleOutline;
                bannerIcon.Foreground = Themes.ThemeManager.Brush("SuccessText");
                txtBanner.Foreground = Themes.ThemeManager.Brush("SuccessText");
            }
            else
            {
                banner.Background = Themes.ThemeManager.Brush("ErrorSoft");
                banner.BorderBrush = Themes.ThemeManager.Brush("ErrorBorder");
                bannerIcon.Kind = Material.Icons.MaterialIconKind.AlertCircleOutline;
                bannerIcon.Foreground = Themes.ThemeManager.Brush("ErrorText");
                txtBanner.Foreground = Themes.ThemeManager.Brush("ErrorText");
            }
        }

        private static SolidColorBrush Brush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Only roles 5 and 6 have names; any other value is shown as "role n".
        /// </summary>
        private static string RoleLabel(int role) => role switch
        {
            5 => "Project (PCA)",
            6 => "Team (TLA)",
            _ => $"role {role}"
        };

        /// <summary>
        /// Setting DialogResult also closes the window when it was opened as a dialog.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e) { Proceed = false; DialogResult = false; }
        private void BtnDelete_Click(object sender, RoutedEventArgs e) { Proceed = true; DialogResult = true; }

        /// <summary>
        /// Binding shape for one dgPlan line; all strings start empty so the grid never shows null
        /// text.
        /// </summary>
        private sealed class Row
        {
            public string Root { get; set; } = string.Empty;
            public string StepText { get; set; } = string.Empty;
            public string Action { get; set; } = string.Empty;
            public string Type { get; set; } = string.Empty;
            public string IdText { get; set; } = string.Empty;
            public string Detail { get; set; } = string.Empty;
            public bool Implicit { get; set; }
            public string Tooltip { get; set; } = string.Empty;
        }
    }
}
