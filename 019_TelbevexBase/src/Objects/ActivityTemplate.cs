using System.Collections.Generic;

namespace Telbevex.Base.Objects
{
    /// <summary>
    /// Activity template object. Beyond the common Obj fields it carries its own list of attributes
    /// that activities built from it use.
    /// </summary>
    public class ActivityTemplate : Obj
    {
        // =====================================================================
        // Foundation: Template-only relationships
        // =====================================================================

        protected List<DataAtt> _TemplateAtts;

        /// <summary>
        /// Relationship to Attributes designed for activity template
        /// </summary>
        public virtual List<DataAtt> TemplateAtts
        {
            get
            {
                // Lazily created so callers can add to the list without a null check; assigning
                // null through the setter just makes the next read return a new empty list.
                if (_TemplateAtts == null)
                { _TemplateAtts = new List<DataAtt>(); }

                return _TemplateAtts;
            }
            set
            {
                _TemplateAtts = value;
            }
        }

        /// <summary>
        /// Verb used when this template raises a notification event.
        /// </summary>
        public string RaiseVerb { get; set; }

        /// <summary>
        /// Descriptive sentence about what this template raises.
        /// </summary>
        public string RaiseDescription { get; set; }

        public override AppIcon GetIcon()
        {
            return AppIcon.ActivityTemplate;
        }

        public override ObjTypes A
        {
            get
            {
                return ObjTypes.ActivityTemplate;
            }
        }
    }
}
