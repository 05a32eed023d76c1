/*
 * List-row view model that wraps a User with its parent relation and extended data. It exposes
 * checkbox state, two description lines that raise change notifications, and a status colour,
 * status text and role visibility derived from the relation's rtB status. The constructor fills
 * CategoryDescription from the extended data, and MeetsFilter searches the descriptions, the
 * status text and the category.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.WpfInterop.List
{
    public class UserListItem_VM : GenericListItem_VM
    {
        public User User { get; private set; }
        public RelParentUserExtended extended { get; private set; }
        public Rel_Parent_User parent_user { get; private set; }


        #region Properties


        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        /// <summary>
        /// These two auto-properties raise no change notification, so a value set after the row is
        /// bound is not pushed to the view.
        /// </summary>
        public Visibility IsCheckbox { get; set; } = Visibility.Hidden;

        public bool IsCheckboxEnabled { get; set; } = true;
        /// <summary>
        /// Black when there is no relation, one colour for each known status (Approved green,
        /// Denied red, DeniedAndBlocked dark red, New blue, RequestPending goldenrod), and gray for
        /// any other rtB value. parent_user is set only in the constructor, so the colour stays
        /// fixed for the row's life.
        /// </summary>
        public Color statusColor
        {
            get
            {
                if (this.parent_user == null)
                {
                    return Colors.Black;
                }

                if (this.parent_user.rtB == Rel_Parent_User.enStatus.Approved)
                {
                    return Colors.Green;
                }
                if (this.parent_user.rtB == Rel_Parent_User.enStatus.Denied)
                {
                    return Colors.Red;
                }
                if (this.parent_user.rtB == Rel_Parent_User.enStatus.DeniedAndBlocked)
                {
                    return Colors.DarkRed;
                }
                if (this.parent_user.rtB == Rel_Parent_User.enStatus.New)
                {
                    return Colors.DodgerBlue;
                }
                if (this.parent_user.rtB == Rel_Parent_User.enStatus.RequestPending)
                {
                    return Colors.Goldenrod;
                }
                return Colors.Gray;
            }
        }

        /// <summary>
        /// Only the Approved status shows the role description; every other status shows its
        /// enum name, and a missing relation shows the literal "null".
        /// </summary>
        public string statusText
        {
            get
            {
                if (this.parent_user == null)
                {
                    return "null";
                }

                if (this.parent_user.rtB == Rel_Parent_User.enStatus.Approved)
                {
                    return parent_user.GetRoleDesc();
                }
                else
                {
                    return this.parent_user.rtB.ToString();
                }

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
        /// Must match the Approved case in statusText, so the role area shows only when a role
        /// description is the text.
        /// </summary>
        public Visibility roleVisibility
        {
            get
            {
                if (this.parent_user != null
                    && this.parent_user.rtB == Rel_Parent_User.enStatus.Approved)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }



        #endregion



        #region constructor

        public UserListItem_VM(User user, Rel_Parent_User parent_user, RelParentUserExtended extended)
        {
            this.User = user;
            this.extended = extended;
            this.parent_user = parent_user;

            if (extended != null)
            {
                // Reads the category from the second system attribute, so SystemAtts needs at
                // least two entries. A null DataRec or null value leaves CategoryDescription
                // unchanged, while an empty string becomes "(no category)".
                DataRec dr = extended.SystemAtts[1].DataRec;
                if (dr != null && dr.v != null)
                {
                    this.CategoryDescription = (string)dr.v;
                    if (this.CategoryDescription == "") this.CategoryDescription = "(no category)";
                }
            }
        }



        #endregion

        /// <summary>
        /// The filter is compared with lower-cased text but is not lowered itself, so only a
        /// lower-case filter can match: "smith" finds a desc1 of "Smith, J" but "Smith" does not.
        /// Null descriptions count as empty, and a row without a relation has the status text
        /// "null", so the filter "null" matches it.
        /// </summary>
        public override bool MeetsFilter(string filter)
        {
            if ((this.desc1 ?? "").ToLower().Contains(filter)
                        || (this.desc2 ?? "").ToLower().Contains(filter)
                        || (this.statusText ?? "").ToLower().Contains(filter)
                        || (this.CategoryDescription ?? "").ToLower().Contains(filter)
                )
            {
                return true;
            }
            return false;
        }
    }
}
