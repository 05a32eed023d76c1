/*
 * Provides shared helpers for context-menu functions: a test that a selection holds only activity
 * instances, and actions that act on world objects. An activity is turned into its world object in
 * two awaited steps: the activity's linked thing id is looked up, then a GetXObj tool is executed
 * for that id. Ids of 0 or less and failed tool results are skipped quietly. The resolved object
 * is then shown in a details window or opened as an external link. Both single-object actions are
 * async void, so callers start them and cannot await their completion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public abstract class BaseFunction : WpfInterop.BaseContextFunctions.BaseFunction
    {
        protected BaseFunction(WpfInterop.BaseContextFunctions.BaseMenu cm) : base(cm) {}

        /// <summary>
        /// Returns false for a null or empty list, so an empty selection never counts as all
        /// activities. Otherwise it returns true only when every object's A equals
        /// ActivityInstance.
        /// </summary>
        protected static bool iv_AllActivityInstances(List<Obj> selecteds)
        {
            if (selecteds == null || selecteds.Count == 0)
                return false;

            foreach (Obj o in selecteds)
            {
                if (o.A != ObjTypes.ActivityInstance)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each activity resolves on its own and gets its own window, so selecting three linked
        /// activities opens three windows. Because the method is async void, control goes back to
        /// the caller at the first await, before any window appears.
        /// </summary>
        protected static async void go_OpenSimDetailsWindow(List<ActivityInstance> selecteds)
        {
            if (selecteds == null || selecteds.Count == 0)
                return;
            foreach (Obj o1 in selecteds)
            {
                if (o1 is ActivityInstance)
                {
                    int aiId = ((ActivityInstance)o1).id;
                    int xoId = await Tools.AE.GetActivityLinkedThingIdAsync(aiId);
                    XObj xo = null;

                    // A linked id of 0 or less means there is no linked thing, so the tool call is
                    // skipped and xo stays null.
                    if (xoId > 0)
                    {
                        var r = await GeneralContext.Tools.Execute<L4.Toolbox.Dad.Tools.Objects.GetXObjInput, XObj>(
                            new L4.Toolbox.Dad.Tools.Objects.GetXObjTool(),
                            new L4.Toolbox.Dad.Tools.Objects.GetXObjInput(xoId));
                        xo = r.Success ? r.Value : null;
                    }

                    if (xo != null)
                        go_OpenSimDetailsWindow(xo);
                }
            }
        }

        /// <summary>
        /// The window is owned by the main window, centred on it and kept out of the taskbar. Init
        /// is awaited before Show so the window first appears with the object already loaded, and
        /// Refresh runs after it is visible.
        /// </summary>
        public static async void go_OpenSimDetailsWindow(XObj xo)
        {
            Telbevex.Desktop.WorldUiInterop.WorldObjectDetails.WorldObjectDetailsWindow idw =
                        new Desktop.WorldUiInterop.WorldObjectDetails.WorldObjectDetailsWindow();
            idw.Owner = Application.Current.MainWindow;
            idw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            idw.ShowInTaskbar = false;
            
            await idw.Init(xo);
            idw.Show();
            idw.Refresh();
        }

        /// <summary>
        /// Activity instances are resolved as above, and XObjs are passed straight on; other object
        /// types are ignored. True means at least one launch was started. go_OpenInSim is not
        /// awaited and may still find no link.
        /// </summary>
        protected static async Task<bool> go_OpenInSimAsync(List<Obj> selecteds)
        {
            if (selecteds == null || selecteds.Count == 0)
                return false;

            bool result = false;

            foreach (Obj o1 in selecteds)
            {
                if (o1 is ActivityInstance)
                {
                    ActivityInstance ai = (ActivityInstance)o1;
                    int xoId = await Tools.AE.GetActivityLinkedThingIdAsync(ai.id);
                    XObj xo = null;

                    if (xoId > 0)
                    {
                        var r = await GeneralContext.Tools.Execute<L4.Toolbox.Dad.Tools.Objects.GetXObjInput, XObj>(
                            new L4.Toolbox.Dad.Tools.Objects.GetXObjTool(),
                            new L4.Toolbox.Dad.Tools.Objects.GetXObjInput(xoId));
                        xo = r.Success ? r.Value : null;
                    }

                    if (xo != null)
                    {
                        go_OpenInSim(xo);
                        result = true;
                    }
                }
                else if (o1 is XObj)
                {
                    go_OpenInSim((XObj)o1);
                    result = true;
                }
            }
            return result;
        }

        public static async void go_OpenInSim(XObj xo)
        {
            // The connection is a tuple: Item1 is cast to the connection category, and Item2 and
            // Item3 go into the link along with the object's id and E.
            var conn=App.CurrentScopeContainer.DAD_VersionServerDatabase;
            var link = DADLink.GetDADLink(conn.Item2, conn.Item3, (Telbevex.Base.Objects.DbConnInfo.Category)conn.Item1, xo.id, xo.E);
            // A null link does nothing and shows no notice; otherwise the link is shown to the
            // user before the operating system is asked to open it.
            if (link != null)
            {
                Display.Notify("Launch", "Launching external link: " + System.Environment.NewLine + link, Display2.Category.Info);
                AppWorkflows.FileOperations.OpenFileOnWindows(link);
            }
        }
    }
}
