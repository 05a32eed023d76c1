/*
 * Context menu for an attachment on a qualification. It offers Open, a separator, then Remove, and
 * all of them share one CachedImages. PrepForPopupAsync must run before the menu is shown. It
 * stores the attachment and its qualification, which both functions read through their menu
 * property. It then returns the result of IsAnyMenuItemValidAsync, so the caller knows whether any
 * item applies.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.UI.Core.Toolsets;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.MainInterface.Settings.UserQualificationContextFunctions
{
    public class AttachmentMenu : BaseMenu
    {
        CachedImages ci { get; set; }
        
        public MyQualificationsControl ParentControl { get; private set; }
        public QualificationAttachment_VM SelectedAttachment { get; private set; }
        public UserQualification_VM ParentQualification { get; private set; }

        public AttachmentMenu(MyQualificationsControl parentControl)
        {
            ci = new CachedImages();
            ParentControl = parentControl;

            this.Items.Add(new BaseMenuItem(new OpenAttachment(this), ci));
            this.Items.Add(new System.Windows.Controls.Separator());
            this.Items.Add(new BaseMenuItem(new RemoveAttachment(this), ci));
        }


        public async Task<bool> PrepForPopupAsync(QualificationAttachment_VM attachment, UserQualification_VM parentQualification)
        {
            SelectedAttachment = attachment;
            ParentQualification = parentQualification;

            return await IsAnyMenuItemValidAsync();
        }
    }
}
