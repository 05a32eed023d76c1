/*
 * Holds the team members chosen on the wizard's member page. The page is visible only to the TL
 * and TLA roles, and SetResult replaces the whole selection, then raises ControlStatusChanged.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public class SelectTeamMembers_VM : Base_VM
    {
        public bool AllowMultiple { get; set; }


        public ObservableCollection<Obj> Items { get; private set; } = new ObservableCollection<Obj>();

        public string SubTitle { get; private set; }

        public string NoneSelectedCaption { get; private set; }

        public Visibility Visibility { get; private set; }

        public event System.EventHandler ControlStatusChanged;

        public SelectTeamMembers_VM()
        {
            var role = App.CurrentRole;
            if (role == TelbevexConstants.TelbevexRoles.TL || role == TelbevexConstants.TelbevexRoles.TLA)
                Visibility = Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;

            AllowMultiple = true;
            Title = "Assign Team Member(s)";
            NoneSelectedCaption = "No team members selected.";
            SubTitle = "(Optional) Assign to selected Team Member(s):";
        }

        /// <summary>
        /// Null and empty lists both leave Items empty. The event is raised in every case, even
        /// when nothing changed.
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
