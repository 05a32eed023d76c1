/*
 * Context menu for the work history view. It keeps the WorkHistory_VM it was created for and
 * offers a single OpenReportFormat entry built against this menu.
 */
using System.Windows.Controls;

using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;


//----------------------------------------------------------------------------
//
//----------------------------------------------------------------------------
namespace Telbevex.Desktop.GeneralControls.WorkHistory.ContextFunctions
    {
    //----------------------------------------------------------------
    //
    //----------------------------------------------------------------
    public class Menu : BaseMenu
        {
        /// <summary>
        /// Settable only inside the class, so the menu stays tied to the one view model given at
        /// construction.
        /// </summary>
        public WorkHistory_VM Work_vm { get; private set; }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public Menu(WorkHistory_VM work_vm)
            {
            // Assigned before the menu item is created.
            Work_vm = work_vm;

            //Add context menu functions (use the ci (Context Input) to pass parameters)
            this.Items.Add(new BaseMenuItem(new OpenReportFormat(this), ci));
            }
        }
    }
