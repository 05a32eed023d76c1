/*
 * Wraps the synchronous attribute chooser in an already completed task, so callers can await the
 * ticked attributes.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ProjectControl.Attributes;

namespace Telbevex.Desktop.Tree;
    public static class TreeSelectNodes_CommonFunctions
    {
        public static Task<List<DataAtt>?> SelectAttribs()
        {
            List<DataAtt> selected = AttributeChooser.Pick("Tick the attributes to add. Ticking a folder or a set ticks everything inside it.");
            return Task.FromResult<List<DataAtt>?>(selected);
        }
    }
