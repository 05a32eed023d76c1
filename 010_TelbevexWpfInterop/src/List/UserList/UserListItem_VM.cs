/*
 * View model for one user row, wrapping the User together with its parent relation and extended
 * data. Its status colour, status text and role visibility come from the relation's rtB status.
 * Its category is read from the extended system attributes at construction. MeetsFilter searches
 * the displayed texts.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop.List.UserList;
using System.Windows;
using System.Windows.Media;
using static Telbevex.Base.Rel.Rel_Parent_User;

namespace Telbevex.WpfInterop.List.UserList
{
    public class UserListItem_VM : GenericListItem_VM
    {
        public User User { get; private set; }

        public RelParentUserExtended extended { get; private set; }

        public Rel_Parent_User parent_user { get; private set; }

        private bool _isChecked;

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }

        /// <summary>
        /// With no relation the colour is black. Otherwise each listed status has its own colour,
        /// and any other status is gray.
        /// </summary>
        public Color statusColor
        {
            get
            {
                if (parent_user == null)
                    return Colors.Black;

                if (parent_user.rtB == enStatus.Accepted)
                    return Colors.Green;

                else if (parent_user.rtB == enStatus.PendingAdmin)
                    return Colors.Red;

                else if (parent_user.rtB == enStatus.Join)
                    return Colors.DarkRed;

                else if (parent_user.rtB == enStatus.Pending)
                    return Colors.DodgerBlue;

                else if (parent_user.rtB == enStatus.Subscribed)
                    return Colors.Goldenrod;

                else
                    return Colors.Gray;
            }
        }

        /// <summary>
        /// Returns the literal text "null" when there is no relation. A non-accepted status shows
        /// its enum name, and only an accepted one shows the role description.
        /// </summary>
        public string statusText
        {
            get
            {
                if (parent_user == null)
                    return "null";

                if (parent_user.rtB != enStatus.Accepted)
                    return parent_user.rtB.ToString();

                return parent_user.GetRoleDesc();
            }
        }

        private string _desc1;

        public string desc1
        {
            get { return _desc1; }
            set
            {
                _desc1 = value;
                RaisePropertyChanged("desc1");
            }
        }

        private string _desc2;

        public string desc2
        {
            get { return _desc2; }
            set
            {
                _desc2 = value;
                RaisePropertyChanged("desc2");
            }
        }

        /// <summary>
        /// Visible only for accepted relations, the same case in which statusText shows the role.
        /// </summary>
        public Visibility roleVisibility
        {
            get
            {
                if (parent_user != null && parent_user.rtB == enStatus.Accepted)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These two settings raise no change notification, so bindings only see values that were
        /// set before they read them.
        /// </summary>
        public Visibility IsCheckbox { get; set; } = Visibility.Collapsed;

        public bool IsCheckboxEnabled { get; set; } = true;

        public UserListItem_VM(User user, Rel_Parent_User parent_user, RelParentUserExtended extended)
        {
            User = user;
            this.extended = extended;
            this.parent_user = parent_user;
            if (extended != null)
            {
                // The category comes from the second system attribute's data record. Without
                // extended data, or with a null value, CategoryDescription stays null.
                var dr = extended.SystemAtts[1].DataRec;
                if (dr != null && dr.v != null)
                {
                    CategoryDescription = (string)dr.v;
                    // An empty stored category becomes "(no category)", which
                    // MeetsCategory("Uncategorised") still counts as uncategorised.
                    if (CategoryDescription == "")
                        CategoryDescription = "(no category)";
                }
            }
        }

        public override bool MeetsFilter(string filter)
        {
            // The filter arrives lowercased, so each field is lowercased and null fields count as
            // empty. For example, filter "pend" matches a statusText of "Pending".
            if ((((desc1 ?? "").ToLower().Contains(filter)) || ((desc2 ?? "").ToLower().Contains(filter)) || ((statusText ?? "").ToLower().Contains(filter)) || ((CategoryDescription ?? "").ToLower().Contains(filter))))
                return true;

            return false;
        }
    }
}
