using System;
using System.Diagnostics;
using Telbevex.Base.Objects;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Base.Rel
{
    /// <summary>
    /// Rel_ActivityRuleset_Teams Class<br/>
    /// <br/>
    /// 
    /// The Team -> ActivityInstance relationship is actually stemming from a team reference
    /// on an ActivityRuleset. This reference is established on ActivityRuleset, and then
    /// migrated to the ActivityInstance when the ActivityRuleset is instantiated. 
    /// 
    /// All classses referenced by an Activity (being a DataAcquistion) are therefore also
    /// rererenced by ActivityRuleset, and the Activity cache copies this relship from
    /// ActivityRuleset where required and creates a misnomer on ActivityInstance, just so
    /// that this relationship is available for simplified lookup thereon.
    /// 
    /// </summary>
    ///
    public class Rel_ActivityRuleset_Teams : Rel
    {
        /// <summary>
        /// Constant type; the base setter for rtA is overridden away here.
        /// </summary>
        public override RelTypes rtA { get { return RelTypes.ActivityRuleset_Teams; } }

        /// <summary>
        /// Flags: a team can be required for both steps, e.g. ForCompletion | ForChecking stores 3
        /// in rtB.
        /// </summary>
        [Flags]
        public enum enRequiredActions
        {
            None = 0,
            ForCompletion = 0x01,
            ForChecking = 0x02
        };

        /// <summary>
        /// Typed view over the base integer rtB; hides the base property, so code holding a plain
        /// Rel sees the raw int.
        /// </summary>
        public virtual enRequiredActions rtB
        {
            get { return (enRequiredActions) base.rtB; }
            set { base.rtB = (int) value; }
        }

        public Rel_ActivityRuleset_Teams() : base()
        {
        }
    }
}
