/*
 * Backs the wizard's data-entry step: Init wraps the loaded template's attributes in an editable
 * TemplatedDataSections_VM, and GetResult later collects that view model's changes.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Desktop.Interop;
using Telbevex.WpfInterop;
using System.Collections.Generic;
using Telbevex.UI.Core.ActivityDetails.Data;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public class DataEntryResult
    {
        public List<Tuple2_IntString> dataChanges { get; set; } = new List<Tuple2_IntString>();
    }

    public class DataEntry_VM:Base_VM
    {
        // the templated data sections view model lives in UI.Core to allow reuse

        public TemplatedDataSections_VM sections_vm { get; private set; }
        public ActivityTemplate template { get; private set; } 
        public DataEntryResult result { get; set; }

        /// <summary>
        /// Must run before GetResult, since sections_vm is only created here; the change
        /// notification lets bindings pick up the new sections instance.
        /// </summary>
        public void Init(ActivityTemplate loaded_template)
        {
            template = loaded_template;
            this.sections_vm = new TemplatedDataSections_VM(template.TemplateAtts, CoreServices.Session);
            this.sections_vm.IsEditable = true;
            this.sections_vm.Init_Step1_Set_UnPaginated_Sections();
            RaisePropertyChanged("sections_vm");
        }
        public DataEntryResult GetResult()
        {
            // Builds a fresh result on each call and also stores it in the result property, which
            // the window reads because it ignores the return value.
            result = new DataEntryResult();
            result.dataChanges = sections_vm.GetChanges();
            return result;
        }
    }
}
