/*
 * A dialog and its view model that give a batch of selected objects one category string in a
 * single save. One of the two Init methods must run first: it records the context and selection,
 * sets the title and fills the list of existing categories. The context then decides which branch
 * of the DoActualSaving override writes the value. The OK handler awaits SaveChanges and closes
 * with a true result only when it does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.GeneralControls.ListViewCategorise
{
    /// <summary>
    /// Interaction logic for CategoriseWindow.xaml
    /// </summary>
    public partial class CategoriseWindow : CustomChromeLibrary.CustomChromeWindow
    {

        public CategoriseWindow()
        {
            InitializeComponent();

            btnCancel.Click += BtnCancel_Click;
            btnOk.Click += BtnOk_Click;
        }

        /// <summary>
        /// On an exception the progress indicator is hidden, the message is shown and the window
        /// stays open, so the user can retry or cancel. DialogResult becomes true only after a save
        /// that completed without throwing.
        /// </summary>
        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Categorise_VM vm = (Categorise_VM)this.DataContext;
            try
            {
                await vm.SaveChanges();
            }catch(Exception x)
            {
                vm.ProgressVisibility = Visibility.Collapsed;
                Display2.ErrorDialog("Categories not saved", x.Message);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }


    /// <summary>
    /// Categorises the selected users (the chosen category is written to a system attribute of the
    /// extended object of each user's relation) or the selected attributes (their CategoryTag).
    /// </summary>
    public class Categorise_VM : BaseCategoriseListItems_VM
    {
        /// <summary>
        /// Set by Init_ForUsers or Init_ForAttributes. If neither has run, it holds Users, the
        /// enum's first value.
        /// </summary>
        Contexts context { get; set; }


        public Categorise_VM () : base()
        {
            IsNone = true;

            this.NewText = "";
        }


        /// <summary>
        /// Errors while loading the existing categories are shown as a notification, not rethrown.
        /// The busy status is cleared in the finally block either way. With one user the title
        /// names that user; with three it reads "Categorise 3 Selected Users".
        /// </summary>
        public async Task Init_ForUsers(List<Obj> selected_users, Desktop.GeneralControls.UserList.UserList_VM vm)
        {
            // The context chosen here decides which branch DoActualSaving takes.
            context = Contexts.Users;
            source_vm = vm;

            try
            {
                _Selected_Objs = selected_users;


                if (_Selected_Objs.Count == 1)
                {
                    Title = "Categorise Selected User '" + _Selected_Objs[0].D + "'";
                }
                else
                {
                    Title = "Categorise " + _Selected_Objs.Count + " Selected Users";
                }


                // Load existing categories
                List<string> categories = await Tools.AE.GetDistinctUserCategoryValuesAsync(vm.source_rtA, vm._parent.id);
                ExistingItems.Clear();
                foreach (string cat in categories)
                {
                    ExistingItems.Add(cat);
                }
            }catch(Exception x)
            {
                Display.Notify("Error", x.Message, Display2.Category.Error);
            }finally
            {
                Update_Busy_Status(false, "");
            }
        }


        /// <summary>
        /// Categorises the selected attributes: the category is their CategoryTag system attribute,
        /// and the choices offered are the categories they already carry.
        /// </summary>
        public void Init_ForAttributes(List<Obj> selected_attributes)
        {
            context = Contexts.Attributes;
            _Selected_Objs = selected_attributes;
            Title = _Selected_Objs.Count == 1
                ? "Categorise Selected Attribute '" + _Selected_Objs[0].D + "'"
                : "Categorise " + _Selected_Objs.Count + " Selected Attributes";

            ExistingItems.Clear();
            // Only DataAtt items contribute. Missing or empty tags are dropped and duplicates
            // collapse, so two attributes tagged "A" plus one untagged attribute give the single
            // choice "A".
            foreach (string cat in _Selected_Objs.OfType<DataAtt>()
                         .Select(a => a.SystemAtts[(int)DataAtt.SysAttIdx.CategoryTag].DataRec?.vString())
                         .Where(c => !string.IsNullOrEmpty(c)).Distinct())
            {
                ExistingItems.Add(cat);
            }
        }

        /// <summary>
        /// In the attributes branch a null category is written as an empty string and the method
        /// returns early. In the users branch an empty category means clearing.
        /// </summary>
        protected override async Task DoActualSaving(string newCategory)
        {
            if (context == Contexts.Attributes)
            {
                foreach (DataAtt da in base._Selected_Objs.OfType<DataAtt>())
                {
                    // An existing value row is updated in place; otherwise the attribute is set,
                    // which creates its value.
                    DataAtt tag = da.SystemAtts[(int)DataAtt.SysAttIdx.CategoryTag];
                    // A row id above zero means a stored value row already exists.
                    if (tag.DataRec != null && tag.DataRec.idD > 0)
                        await Tools.AE.UpdateStringByRowIdAsync(tag.DataRec.idD, newCategory ?? "");
                    else
                        await Tools.AE.SetSystemAttStringAsync(da.id, tag.id, newCategory ?? "");
                }
                return;
            }

            if (context == Contexts.Users)
            {
                // One triple per selected user: the list's parent id, the user id and the
                // parent_user id of the matching list item.
                var extendeds_to_load = new List<Tuple3_IntIntInt>();

                var lv = (Desktop.GeneralControls.UserList.UserList_VM)source_vm;
                foreach (Obj userTelbevex in base._Selected_Objs)
                {
                    // First throws if no child of the source list carries this user's id, so every
                    // selected user must appear in that list.
                    var item = (UserListItem_VM)lv.Children.First(x => (x as UserListItem_VM).User.id == userTelbevex.id);
                    extendeds_to_load.Add(new Tuple3_IntIntInt(
                        lv._parent.id,          // parentID (UserList_VM._parent.id)
                        userTelbevex.id,             // userID
                        item.parent_user.id));
                }

                bool clearing = string.IsNullOrEmpty(newCategory);

                // Categorise: every selected user's relation gets an extended object (created if missing).
                // Clear: match only, so no new rows are created just to hold an empty category.
                List<RelParentUserExtended> atts = clearing
                    ? await Tools.AE.FindExtendedObjectsForTelbevexRelationsAsync(extendeds_to_load)
                    : await Tools.AE.EnsureExtendedObjectsForTelbevexRelationsAsync(extendeds_to_load);

                // Fewer results than requested relations aborts the save before any category value
                // is written. When clearing, Find returns no object for a relation that has none,
                // so such a user also triggers this.
                if (atts.Count < extendeds_to_load.Count)
                {
                    throw new InvalidOperationException(
                        $"Only {atts.Count} of {extendeds_to_load.Count} member(s) could be categorised. Nothing was saved for the rest.");
                }

                foreach (RelParentUserExtended extended in atts)
                {
                    // Index 1 is the system attribute that receives the category.
                    var att = extended.SystemAtts[1];
                    // With a new category every returned object is written. When clearing, only
                    // objects that already exist and already hold a stored value row are touched.
                    if (!clearing ||
                        (extended.id > 0 && att.DataRec != null && att.DataRec.idD > 0))
                    {
                        // An existing value row is overwritten by its row id. Otherwise
                        // SetSystemAttStringAsync is called on the extended object to create the
                        // value.
                        if (att.DataRec != null && att.DataRec.idD > 0)
                        {
                            await Tools.AE.UpdateStringByRowIdAsync(att.DataRec.idD, newCategory);
                        }
                        else
                        {
                            await Tools.AE.SetSystemAttStringAsync(extended.id, att.id, newCategory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chosen by the Init method that was called, and read by DoActualSaving to pick between
        /// the attribute and user save paths.
        /// </summary>
        public enum Contexts
        {
            Users,
            Attributes
        }
    }
}
