/*
 * Groups a flat list of data attributes into display sections. Each SectionHeader attribute opens
 * a new section, which takes that attribute's text, PDF exclusion and column count. Every other
 * attribute becomes a row of the most recent section. Sections are built once, in the constructor,
 * and Atts keeps the list it was given.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    public class DataAtts_VM
    {
        public List<DataAtt> Atts { get; private set; }

        public bool ShowLastEditInfo { get; set; }
        public Obj Parent { get; private set; } //The Obj class that contains this set of data attributes

        public List<DataAttSection_VM> Sections { get; set; }

        public bool ShowDataSignoffs { get; set; }

        public DataAtts_VM(List<DataAtt> atts, Obj parent)
        {
            Atts = atts;
            Parent = parent;

            int parent_id = 0;
            this.Sections = new List<DataAttSection_VM>();
            if (parent != null)
            {
                parent_id = parent.id;
            }

            // A null or empty list still yields one placeholder section, so Sections is never
            // empty after construction.
            if (atts == null || atts.Count == 0)
            {
                this.Sections.Add(new DataAttSection_VM("New Section", parent_id));
                return;
            }

            //For each DataAtt
            DataAttSection_VM cur_section = null;
            foreach (var att in atts)
            {
                if (att.C == DataAtt.DataTypes.SectionHeader)
                {
                    cur_section = new DataAttSection_VM(att.D, parent_id)
                    {
                        HeaderAtt = att,
                        ExcludeFromPdf = att.IsExcludedFromPdf(),
                        Columns = att.SectionColumns()
                    };
                    this.Sections.Add(cur_section);
                }
                else
                {
                    // Rows before the first header go into a "..." section. For example, [row,
                    // header H, row] gives a "..." section with one row and an H section with one
                    // row.
                    if (cur_section == null) //if this is the first section which doesn't have a header, then create new section.
                    {
                        cur_section = new DataAttSection_VM("...", parent_id);
                        this.Sections.Add(cur_section);
                    }
                    cur_section.Atts.Add(new DataAttRow_VM(att));
                }
            }
        }
    }
}
