/*
 * Builds the list of email recipients for one alert type from subscriber rows cached on
 * App.CurrentScopeContainer. The view model starts busy. InitAsync fills Items with a row for each
 * subscriber who has not disabled the alert, hides the control when no row qualifies, and always
 * ends by raising Visibility and clearing the busy state. Each row sets its tick and whether it is
 * editable from the subscriber's relation. GetSelectedEmails reads the ticked rows back.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Base.Rel.Rel_Email_Parent_User;

namespace Telbevex.Desktop.EmailDistribution;

    public class EmailDistributionControl_VM: Base_VM
    {
        enAlertType AlertType { get; set; }

        public ObservableCollection<EmailDistributionRow_VM> Items { get; private set; }

        public Visibility Visibility { get; private set; }





        /// <summary>
        /// The busy state stays on until InitAsync finishes, so callers must run InitAsync after
        /// construction.
        /// </summary>
        public EmailDistributionControl_VM(enAlertType alertType)
        {
            this.AlertType = alertType;

            this.Items = new ObservableCollection<EmailDistributionRow_VM>();

            this.Update_Busy_Status(true, "Loading...");
        }

        public async Task InitAsync()
        {
            try
            {

                // Items is cleared first so that calling InitAsync again does not duplicate rows.
                this.Items.Clear();

                List<ParentEmailSubscriberRow> cachedEmailSubs;
                // Only these two alert types have a cache. Any other type returns with Items empty
                // and Visibility left as it was, although the finally block still clears the busy
                // state.
                switch (this.AlertType)
                {

                    case enAlertType.RaisingAnActivity:

                        cachedEmailSubs = App.CurrentScopeContainer.CachedEmailSubs_RaisingAnActivity;
                        break;


                    case enAlertType.UpdatingActivities:

                        cachedEmailSubs = App.CurrentScopeContainer.CachedEmailSubs_UpdatingActivities;

                        break;



                    default:
                        // Nothing else supported

                        return;
                }

                // A null or empty cache hides the control instead of showing an empty list.
                if (cachedEmailSubs == null || cachedEmailSubs.Count == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }

                // This flag records whether any row got past the filter. For example, if all three
                // cached subscribers are Disabled, nothing is added and the control collapses.
                bool childRecordsFound = false;

                foreach (ParentEmailSubscriberRow parentEmailSubscriberRow in cachedEmailSubs)
                {


                    // A user with no relation row is listed, as is one with any subscription type
                    // except Disabled; users who opted out never appear.
                    if (parentEmailSubscriberRow.email_parent_user == null
                        || parentEmailSubscriberRow.email_parent_user.rtC != enSubscriptionType.Disabled
                        )
                    {
                        childRecordsFound = true;

                        var row = new EmailDistributionRow_VM(parentEmailSubscriberRow.telbevexUser
                            , parentEmailSubscriberRow.aeUser
                            , parentEmailSubscriberRow.alertType
                            , parentEmailSubscriberRow.email_parent_user);


                        this.Items.Add(row);
                    }
                }


                if (childRecordsFound == false)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }

                this.Visibility = Visibility.Visible;
            }
            finally 
            {
                // Visibility uses a plain auto-property, so the change is raised here. Being in
                // finally, it runs on every exit, including the early returns.
                this.RaisePropertyChanged(nameof(this.Visibility));

                this.Update_Busy_Status(false, "");
            }
        }

        public List<string> GetSelectedEmails()
        {

            // An empty list is returned when nothing is ticked.
            List<string> rval = new List<string>();

            if (this.Items == null)
                return rval;


            foreach (EmailDistributionRow_VM row in this.Items) 
            {
                // Only an explicit true counts; rows that are null or false are skipped.
                if (row.IsChecked == true)
                {
                    // Each entry is the email, a pipe, then the user's D value, so callers must
                    // split on the first pipe.
                    rval.Add(row.EmailString + "|" + row.User.D);
                }
            }


            return rval;


        }



    }

    public class EmailDistributionRow_VM : Base_VM
    {
        public string EmailString { get; set; }

        public Telbevex.Base.Objects.User User { get; set; }

        bool? _IsChecked;
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                this._IsChecked = value;
            }
        }

        enAlertType alertType;


        private Base.Objects.User tm_telbevex { get; set; }
        private Base.Objects.User tm_ae { get; set; }
        public Rel_Email_Parent_User rel { get; private set; }
        /// <summary>
        /// tm_telbevex must not be null, because both the email and User are taken from it.
        /// </summary>
        public EmailDistributionRow_VM(Base.Objects.User tm_telbevex, Base.Objects.User tm_ae, enAlertType alertType, Rel_Email_Parent_User rel)
        {
            this.tm_ae = tm_ae;
            this.tm_telbevex = tm_telbevex;
            this.rel = rel;
            this.alertType = alertType;

            this.EmailString = tm_telbevex.GetEmail();
            this.User = tm_telbevex;

            this.IsChecked = false;

            // With no relation row, the box starts unticked and the user can change it.
            if (rel == null)
            {
                this.IsChecked = false;
                this.IsEnabled = true;
                return;
            }
            // An explicit Always or Disabled relation fixes the box and disables it;
            // only other subscription types stay editable.
            switch (rel.rtC)
            {
                case enSubscriptionType.Always:
                    this.IsChecked = true;
                    this.IsEnabled = false;
                    break;

                case enSubscriptionType.Disabled:
                    this.IsChecked = false;
                    this.IsEnabled = false;
                    break;

                default:
                    this.IsChecked = false;
                    this.IsEnabled = true;
                    break;
            }



        }


    }

    /// <summary>
    /// Interaction logic for EmailDistributionControl.xaml
    /// </summary>
    public partial class EmailDistributionControl : UserControl
    {
        public EmailDistributionControl()
        {
            InitializeComponent();
        }
    }
