/*
 * Context-menu action that asks for files and adds each as an image block to menu.ts._vm.Children,
 * following the same steps as AddAttachment. Each pair from GetFileAdditions_SkipUnreadable yields
 * a DataAtt with C set to DataTypes.ImageBlock, D set to the file's DisplayName, and DataRec.v
 * holding the pair's second element. The DataAtt is wrapped in an AttributeListItem_VM and
 * appended in the order the pairs arrive. UpdateIfEmpty is called once after the loop.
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
    public class AddImage : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        /// <summary>
        /// Casts the base menu to this namespace's Menu on every access; no instance state of its
        /// own is held.
        /// </summary>
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public AddImage(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
            {
            caption = "Add Image";
            this.Icon = Telbevex.Base.Objects.AppIcon.Upload;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override async Task<bool> IsValidAsync()
            {
            await Task.CompletedTask;
            // Always valid: the action never depends on the current selection.
            return true;
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            List<GeneralControls.Attachments.AttachmentFileObject_FromFileSystem> question = AppWorkflows.AttachAFileToSomething.AskForFiles();
            // Leaving here skips UpdateIfEmpty as well, so cancelling or picking nothing changes
            // no view-model state.
            if (question == null || question.Count == 0) return;

            foreach (var pair in AppWorkflows.AttachAFileToSomething.GetFileAdditions_SkipUnreadable(question))
                {
                var fo = pair.Item1;
                var fa = pair.Item2;

                DataAtt da = new DataAtt()
                    {
                    id = 0,
                    C = DataAtt.DataTypes.ImageBlock,
                    D = fo.DisplayName,
                    E = DataAtt.Category.ActivityTemplate,
                    DataRec = new DataRec() { v = fa }
                    };

                // Each item gets its own new CachedImages instance rather than a shared one.
                var item = new ProjectControl.Attributes.AttributeListItem_VM(da, new CachedImages());
                menu.ts._vm.Children.Add(item);
                }

            menu.ts._vm.UpdateIfEmpty();
            }
        }
    }
