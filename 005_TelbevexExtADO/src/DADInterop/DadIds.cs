using Telbevex.Base.DADids;

namespace Telbevex.Ext.ADO.DADInterop
{
    /// <summary>
    /// The DAD type, subtype and lookup ids that the DADInterop calls name. Ids that
    /// Telbevex.Base.DADids holds are taken from there. The ids marked "not held" are known here by
    /// name only: they are set below zero, so they match no stored DAD object and select nothing
    /// until their real values are filled in.
    /// </summary>
    public static class DadIds
    {
        public enum ObjectTypes
        {
            Attribute = Types.Attribute,
            Component = Types.Component,
            Connector = Types.Connector,
            Layer = Types.Layer,
            ComponentParent = -1,                // not held
            ProcessPlant_ProductionObject = -2,  // not held
            EquipmentProperty = -3,              // not held
            System = -4,                         // not held
        }

        public enum Subtypes
        {
            Layer = SubTypes.v13_DesignLayer,    // the layer subtype that the layer query sends (spObjectBaseManagement ..., '1833')
            SavedLayout = -11,                   // not held
            RulesScope = -12,                    // not held
            GroupScope = -13,                    // not held
            Attribute_ObjectLocationUnassigned = -14, // not held
            Attribute_ObjectLocationAssigned = -15,   // not held
            ConnectionPoint = -16,               // not held
            EpropReq_NamePlates = -17,           // not held
            SystemComponent = -18,               // not held
        }

        public enum objectSubTypes_Portal
        {
            SavedLayout = -21,                   // not held
            GroupRoot = -22,                     // not held
            ProcessPlant = -23,                  // not held
            Discussions = -24,                   // not held
        }

        public enum objTypes_CAT
        {
            ProcessPlant = -41,                  // not held
            TagPlantObject = -42,                // not held
        }

        public enum iType_Rel
        {
            Layering = SubTypes.Rel_Layers,      // the relation subtype that the layer query sends (..., 20, 1415, ...)
        }

        public enum LookupTypes
        {
            ObjectId = -31,                      // not held
        }
    }
}
