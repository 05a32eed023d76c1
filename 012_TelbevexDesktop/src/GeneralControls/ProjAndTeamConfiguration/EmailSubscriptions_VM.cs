/*
 * Lists the email alert subscribers of a project or team for one alert type and writes each user's
 * choice back as a subscription relation. Refresh fetches the subscriber rows, sorts them and
 * wraps each in an EmailUserRow_VM, which maps the stored subscription type onto one of three
 * radio flags. Save walks Items and lets each row create or update its own relation. Each row
 * keeps its fetched ParentEmailSubscriberRow and the shared parent object from construction until
 * Save. A row also stores a newly created relation back into that record, so a later Save compares
 * against it instead of creating another one.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.L4.Toolbox.Dad;
using Telbevex.MSALInterop;
using Telbevex.WpfInterop;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public class EmailSubscriptions_VM : Base_VM
    {
        private Rel_Email_Parent_User.enAlertType alertType;
        /// <summary>
        /// There are two ids for the same project or team. The Telbevex id decides the project or
        /// team scope in Refresh, and both ids go to GetValidSubRows.
        /// </summary>
        private int proj_or_teamAE_id;
        private int proj_or_teamTelbevex_id;

        ObservableCollection<EmailUserRow_VM> _Items;
        public ObservableCollection<EmailUserRow_VM> Items => _Items;

        public EmailSubscriptions_VM(Rel_Email_Parent_User.enAlertType alertType, int proj_or_teamTelbevex_id, int proj_or_teamAE_id) 
        {
            _Items = new ObservableCollection<EmailUserRow_VM>();
            this.alertType = alertType;
            this.proj_or_teamTelbevex_id = proj_or_teamTelbevex_id;
            this.proj_or_teamAE_id = proj_or_teamAE_id;


        }   
        /// <summary>
        /// Clears Items and loads the rows again, so a second call shows each subscriber once.
        /// </summary>
        public async Task Refresh()
        {
            Update_Busy_Status(true, "Loading");

            // Only a match with the current project's id counts as a project. Any other id is
            // treated as a team, which also makes teamAE the parent of every row.
            bool isProject = proj_or_teamTelbevex_id == GeneralContext.proj.id;

            // Get valid subs from the DB
            var subs = await ChangeSetFunctions.GetValidSubRows(alertType, proj_or_teamTelbevex_id, proj_or_teamAE_id, isProject, false);

            // The list is cleared only after the fetch has returned, so the old rows stay visible
            // while loading.
            Items.Clear();

            // Sort the list
            if (subs != null && subs.Count > 0)
            {
                // Rows are shown ordered by the user's D value; an empty or null result leaves
                // Items empty.
                subs = subs.OrderBy(e => e.telbevexUser.D).ToList();

                // Every row gets the same parent object, and it becomes idP of any relation a row
                // creates on Save.
                Obj parentAE = isProject ? App.CurrentScopeContainer.projAE : App.CurrentScopeContainer.teamAE;
                foreach (var sub in subs)
                {
                    Items.Add(new EmailUserRow_VM(parentAE, sub));
                }
            }

            Update_Busy_Status(false);
        }
        /// <summary>
        /// Rows are saved one at a time in display order. An exception from one row stops the rows
        /// after it.
        /// </summary>
        public async Task Save()
        {
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    await item.Save();
                }
            }
        }
    }


    public class EmailUserRow_VM : Base_VM
    {
        public string Email { get; set; }
        public User User { get; set; }
        /// <summary>
        /// The three flags form one radio group. Each starts false, and every path through the
        /// constructor sets exactly one of them to true.
        /// </summary>
        private bool? _Sub1 = false;
        public bool? Sub1 // Daily Summary
        {
            get => _Sub1;
            set
            {
                _Sub1 = value;
                RaisePropertyChanged("Sub1");
            }
        }
        private bool? _Sub2 = false;
        public bool? Sub2 // No
        {
            get => _Sub2;
            set
            {
                _Sub2 = value;
                RaisePropertyChanged("Sub2");
            }
        }
        private bool? _Sub3 = false;
        public bool? Sub3 //As it happens
        {
            get => _Sub3;
            set
            {
                _Sub3 = value;
                RaisePropertyChanged("Sub3");
            }
        }

        public bool IsEnabled { get; private set; } //then it accept email subscriptions
        /// <summary>
        /// This is Visible exactly when sub.aeUser is null, which is the same case that disables
        /// the row.
        /// </summary>
        public Visibility visibilityUserHasntLoggedIn { get; private set; }        

        /// <summary>
        /// The radio group of this row's three choices: one per alert type and user, so the lists
        /// of two alert types in one window keep their own choice for the same user.
        /// </summary>
        public string GroupName => $"{sub.alertType}:{User?.id}";

        private Obj parentAE;
        private ParentEmailSubscriberRow sub;
        
        public EmailUserRow_VM(Obj parentAE, ParentEmailSubscriberRow sub) 
        { 
            this.parentAE = parentAE;
            this.sub = sub;

            User = sub.telbevexUser;

            // Without an aeUser the row stays read-only and Email stays null, because the address
            // is only read for users who have an aeUser.
            if (sub.aeUser == null)
            {
                //Editing is disabled - this user hasnt logged into this project / team
                IsEnabled = false;
                visibilityUserHasntLoggedIn = Visibility.Visible;
            }
            else
            {
                Email = sub.telbevexUser?.GetEmail();
                IsEnabled = true;
                visibilityUserHasntLoggedIn = Visibility.Collapsed;
            }

            // With no stored relation, the "no" choice (Sub2) is preselected. For an enabled user,
            // Save will then create a Disabled relation.
            if (sub.email_parent_user == null)
            {
                //Sensible default..
                Sub2 = true;
            }
            else
            {
                // Always maps to Sub3, Optional to Sub1, and Disabled or any other value to Sub2.
                // Save applies the reverse mapping.
                switch (sub.email_parent_user.rtC)
                {
                    case Rel_Email_Parent_User.enSubscriptionType.Always:
                        Sub3 = true;
                        break;
                    case Rel_Email_Parent_User.enSubscriptionType.Optional:
                        Sub1 = true;
                        break;
                    case Rel_Email_Parent_User.enSubscriptionType.Disabled:
                        Sub2 = true;
                        break;
                    default:
                        Sub2 = true;
                        break;
                }
            }
        }
        /// <summary>
        /// Rows without an aeUser are skipped. Otherwise the chosen flag becomes a subscription
        /// type, which is created as a new relation or written over the stored one.
        /// </summary>
        public async Task Save() 
        {
            if (sub.aeUser == null)
            {
                return; //no user record in team or project changeset
                //nothing to do
            }

            // The type stays None only when none of the three flags is true.
            Rel_Email_Parent_User.enSubscriptionType subscriptionType = Rel_Email_Parent_User.enSubscriptionType.None;

            // The flags are checked in the order Sub1, Sub2, Sub3, so if more than one is true the
            // first one wins.
            if (Sub1 == true) //daily summary
            {
                subscriptionType = Rel_Email_Parent_User.enSubscriptionType.Optional; 
            }
            else if (Sub2 == true)//no
            {
                subscriptionType = Rel_Email_Parent_User.enSubscriptionType.Disabled; 
            }
            else if (Sub3 == true)//as it happens
            {
                subscriptionType = Rel_Email_Parent_User.enSubscriptionType.Always;
            }
            
            // A new relation links the parent object (idP) to the aeUser's id (idC), not to the
            // Telbevex user's id.
            if (sub.email_parent_user == null)
            {
                sub.email_parent_user = new Rel_Email_Parent_User()
                {
                    rtB = sub.alertType,
                    rtC = subscriptionType,
                    idP = parentAE.id,
                    idC = sub.aeUser.id,
                };

                // create a rel
                sub.email_parent_user = (Rel_Email_Parent_User)await Tools.AE.CreateRelAsync(sub.email_parent_user);
            }
            else
            {
                //update if required...
                if (sub.email_parent_user.rtC != subscriptionType)
                {
                    // A database call is made only when the type has changed. rtB and Seq are sent
                    // unchanged together with the new rtC.
                    sub.email_parent_user.rtC = subscriptionType;

                    //Update it
                    await Tools.AE.UpdateRelBCSeqAsync(sub.email_parent_user.id, (int)sub.email_parent_user.rtB, (int)sub.email_parent_user.rtC, sub.email_parent_user.Seq);
                }
            }
        }
                

    }

}
