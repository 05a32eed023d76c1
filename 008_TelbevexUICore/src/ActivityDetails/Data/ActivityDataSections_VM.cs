/*
 * Collects an activity form's pending field changes from its split sections, which sit in an
 * observable collection. GetChanges joins each section's changes in collection order, and yields
 * an empty list when there are no sections.
 */
using System.Collections.Generic;

using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

using System.Collections.ObjectModel;

namespace Telbevex.UI.Core.ActivityDetails.Data;

public abstract class ActivityDataSections_VM : DataAtts_VM
{
    public bool IsEditable { get; set; }

    public ObservableCollection<PaginatedDataSection_VM> SectionsAfterStep1Split { get; private set; } = new();

    public ActivityDataSections_VM(List<DataAtt> atts, Obj parent)
        : base(atts, parent) { }

    public List<Tuple2_IntString> GetChanges()
    {
        List<Tuple2_IntString> changes = new();
        foreach (var section in SectionsAfterStep1Split)
        {
            // Changes are appended as they come, so two sections that report the same field both
            // keep their entries.
            changes.AddRange(section.GetChanges());
        }

        return changes;
    }
}
