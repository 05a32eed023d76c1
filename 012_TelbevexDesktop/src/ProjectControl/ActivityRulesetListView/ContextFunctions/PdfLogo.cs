/*
 * Context-menu command that lets the user choose a folder's PDF logo. It loads the project's logo
 * set and stops with guidance when the set has no logos. Otherwise it opens PdfLogoForFolderWindow
 * for the folder. The list is refreshed only when the dialog is accepted and reports a change.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.Exporting.Logos;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    /// <summary>
    /// PDF logo for one folder: pick the project default or one of the project's logos.
    /// </summary>
    public class PdfLogo : BaseFunction
    {
        #region Properties
        private Menu menu => (Menu)cm;

        #endregion

        #region Constructors
        public PdfLogo(BaseMenu cm) : base(cm)
        {
            caption = "PDF logo...";
            Icon = AppIcon.ExportPdf;
        }

        #endregion

        #region Methods
        public override async Task<bool> IsValidAsync()
        {
            // Requires a saved folder (id above zero) and no more than one selected item; a null
            // selecteds list counts as a single selection.
            return menu.selected is not null
                && menu.selected.id > 0
                && menu.selected.A == ObjTypes.Folder
                && !(menu.selecteds is not null && menu.selecteds.Count > 1);
        }

        public override async Task GoAsync()
        {
            Obj folder = menu.selected;
            if (folder is null || folder.A != ObjTypes.Folder)
            {
                return;
            }

            ProjectLogoSet set = await GeneralContext.GetLogoSetAsync();
            // An empty Logos list shows guidance and returns before the dialog is built.
            if (set.Logos.Count == 0)
            {
                Display2.MessageDialog("PDF logo", "This project has no logo yet. Add logos on Configure Project, Additional options, then pick one for this folder.");
                return;
            }

            PdfLogoForFolderWindow diag = new();
            diag.Init(folder, set);
            var result = ModalDialog.Show(diag);
            // The window sets Changed only after a successful save, so accepting an unchanged pick
            // does not trigger a refresh.
            if (result == true && diag.Changed)
            {
                menu.vm.RefreshClicked();
            }
        }

        #endregion
    }
}
