/*
 * Holds the teams chosen for one required action. The constructor fixes whether one or several
 * teams may be chosen and which captions to show, and SetResult replaces the selection and raises
 * ControlStatusChanged.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    /// <summary>
    /// Holds the teams chosen for one required action. The page is visible only to PC and PCA
    /// SYS roles.
    /// </summary>
    public class SelectTeams_VM : Base_VM
    {
        public bool AllowMultiple { get; set; }

        /// <summary>
        /// Fixed at construction. The picker control reads it to decide whether it keeps only the
        /// first chosen team or all of them.
        /// </summary>
        public Rel_ActivityRuleset_Teams.enRequiredActions Context { get; private set; }

        public ObservableCollection<Obj> Items { get; private set; } = new ObservableCollection<Obj>();

        public string SubTitle { get; private set; }

        public string NoneSelectedCaption { get; private set; }

        public Visibility Visibility { get; private set; }

        public event System.EventHandler ControlStatusChanged;

        public SelectTeams_VM(Rel_ActivityRuleset_Teams.enRequiredActions context)
        {
            Context = context;

            var role = App.CurrentRole;
            if (role == TelbevexConstants.TelbevexRoles.PC || role == TelbevexConstants.TelbevexRoles.PCA)
                Visibility = Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;

            // Only ForCompletion and ForChecking are handled. Any other value leaves AllowMultiple
            // false and the title and captions unset.
            switch (context)
            {
                case Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion:
                    // Single choice here matches the wizard, which uses the execution team only
                    // when exactly one is listed.
                    AllowMultiple = false;
                    Title = "Execution Team";
                    NoneSelectedCaption = "No execution team selected.";
                    SubTitle = "(Optional) Select an Execution Team to assign to:";
                    break;

                case Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking:
                    AllowMultiple = true;
                    Title = "Sign-off Team(s)";
                    NoneSelectedCaption = "No sign-off teams selected.";
                    SubTitle = "(Optional) Select Sign-off Team(s) to assign to:";
                    break;
            }
        }

        /// <summary>
        /// Copies the given items into Items, the same collection the list control was bound to.
        /// Null and empty both clear it, and the event is raised every time.
        /// </summary>
        public void SetResult(List<Obj> items)
        {
            Items.Clear();
            if (items != null) if (items.Count > 0)
                    foreach (Obj o in items)
                    {
                        Items.Add(o);
                    }

            ControlStatusChanged?.Invoke(this, null);
        }
    }
}
