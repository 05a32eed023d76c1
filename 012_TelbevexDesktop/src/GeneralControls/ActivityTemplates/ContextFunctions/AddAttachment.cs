/*
 * Context-menu action that asks the user for files and appends one attribute list item per file to
 * menu.ts._vm.Children. GoAsync takes the chosen files and turns each into a pair through
 * GetFileAdditions_SkipUnreadable. It wraps the pair's second element in a DataRec inside a new
 * DataAtt of type AttachmentBlock, and calls UpdateIfEmpty once after the loop. IsValidAsync
 * always returns true, so the action is offered whatever is selected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.L4.Toolbox.AE;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
    {
    public class AddAttachment : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        /// <summary>
        /// Casts the base menu to this namespace's Menu on every access; an InvalidCastException
        /// follows if the function was built with another BaseMenu subtype.
        /// </summary>
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public AddAttachment(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
            {
            caption = "Add Attachment";
            this.Icon = Telbevex.Base.Objects.AppIcon.FieldAttach;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override async Task<bool> IsValidAsync()
            {
            await Task.CompletedTask;
            return true;
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            List<GeneralControls.Attachments.AttachmentFileObject_FromFileSystem> question = AppWorkflows.AttachAFileToSomething.AskForFiles();
            // Null or an empty list ends the action before UpdateIfEmpty runs, so nothing in the
            // view model is touched.
            if (question == null || question.Count == 0) return;

            foreach (var pair in AppWorkflows.AttachAFileToSomething.GetFileAdditions_SkipUnreadable(question))
                {
                var fo = pair.Item1;
                var fa = pair.Item2;

                // The first element of the pair supplies D and the second becomes DataRec.v; C set
                // to DataTypes.AttachmentBlock is the one value that differs from AddImage.
                DataAtt da = new DataAtt()
                    {
                    id = 0,
                    C = DataAtt.DataTypes.AttachmentBlock,
                    D = fo.DisplayName,
                    E = DataAtt.Category.ActivityTemplate,
                    DataRec = new DataRec() { v = fa }
                    };

                var item = new ProjectControl.Attributes.AttributeListItem_VM(da, new CachedImages());
                // Items are appended in the order the pairs arrive.
                menu.ts._vm.Children.Add(item);
                }

            // Called once after all items are added rather than per item.
            menu.ts._vm.UpdateIfEmpty();
            }
        }
    }
