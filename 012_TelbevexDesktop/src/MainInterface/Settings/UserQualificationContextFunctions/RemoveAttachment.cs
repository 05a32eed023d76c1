/*
 * Removes the selected attachment from its qualification after the user confirms with a Yes/No
 * dialog. The removal itself is left to the menu's parent control.
 */
using System;
using System.Windows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using System.Threading.Tasks;

namespace Telbevex.Desktop.MainInterface.Settings.UserQualificationContextFunctions
{
    public class RemoveAttachment : BaseFunction
    {
        AttachmentMenu menu { get { return ((AttachmentMenu)cm); } }
        
        public RemoveAttachment(BaseMenu cm) : base(cm)
        {
            caption = "Remove";
            Icon = AppIcon.Minus;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Both the attachment's file and its parent qualification must be set. GoAsync checks
            // the same rule again, because the selection can change after validation.
            return menu.SelectedAttachment?.BlobFile != null && menu.ParentQualification != null;
        }

        public override async Task GoAsync()
        {
            if (menu.SelectedAttachment?.BlobFile == null || menu.ParentQualification == null)
                return;

            var result = MessageBox.Show($"Are you sure you want to remove the attachment '{menu.SelectedAttachment.DisplayName}'?", 
                "Confirm Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            // Any answer other than Yes, including closing the dialog, cancels the removal.
            if (result != MessageBoxResult.Yes)
                return;

            await menu.ParentControl.RemoveAttachmentAsync(menu.ParentQualification, menu.SelectedAttachment);
        }
    }
}
