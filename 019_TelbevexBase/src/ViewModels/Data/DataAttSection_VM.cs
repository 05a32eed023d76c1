using System;
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    public class DataAttSection_VM
    {
        public string Header { get; set; }
        public int Parent_id { get; set; }
        public DataAtt HeaderAtt { get; set; }
        /// <summary>When true, excludes this section's header and data from the export PDF.</summary>
        public bool ExcludeFromPdf { get; set; }

        /// <summary>Grid columns for this section's data.</summary>
        public int Columns { get; set; }

        public List<DataAttRow_VM> Atts { get; set; } = new List<DataAttRow_VM>();

        public DataAttSection_VM(string header, int parent_id)
        {
            this.Header = header;
            this.Parent_id = parent_id;
        }

        public DataAttSection_VM()
        {
            Header = "Sample Header";
            Parent_id = 0;
        }

        public List<DataAtt> GetDataAtts()
        {
            List<DataAtt> atts = new List<DataAtt>();
            foreach (var att in this.Atts)
            {
                // Returns the DataAtt of each row in row order; rows made with the parameterless
                // constructor add a null.
                atts.Add(att.da);
            }
            return atts;
        }

        /// <summary>
        /// True when the section has more than one row and every row is a
        /// section header or an image block.
        /// </summary>
        public bool IsAllImageAttributes()
        {
            // A section with zero or one row never counts as all-image, even when that row is an
            // image block.
            if (this.Atts == null || this.Atts.Count <= 1) return false;
            foreach (var att in this.Atts)
            {
                if (att.da.C != DataAtt.DataTypes.SectionHeader && att.da.C != DataAtt.DataTypes.ImageBlock)
                    return false;
            }
            return true;
        }
    }
}
