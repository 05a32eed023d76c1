/*
 * Holds the wizard's finish step. The constructor sets at most one of IsPC, IsTL or IsTM from the
 * current scope role, and HasAssignments switches between plain raise and raise-and-assign; all of
 * these raise change notification. When a button is clicked, SetResult stores the chosen action
 * and the activity state it leads to, then raises ControlStatusChanged so the host can act on
 * Result and ResultState.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    public class Finish_VM : Base_VM
    {
        /// <summary>
        /// Values are grouped by tens per role, 1x for PC, 2x for TL and 3x for TM, and must match
        /// the numeric Tag strings on the finish buttons, which are parsed straight into this enum.
        /// </summary>
        public enum FinishClickResult
        {
            //tagged = "10" pc  raise
            PC_Raise = 10,
            //tagged = 11 pc raise and assign
            PC_RaiseAndAssign = 11,
            //tagged = 20 TL  raise
            TL_Raise = 20,
            //tagged = 21 TL raise and assign
            TL_RaiseAndAssign=21,
            //tagged=22 TL flag
            TL_Flag = 22,
            //tagged=23 TL submit 
            TL_Submit = 23,
            //tagged=24 TL complete
            TL_Complete = 24,
            //tagged = 30 TM raise
            TM_Raise = 30,
            //tagged = 31 TM Flag
            TM_Flag = 31,
            //tagged= 32 TM Submit
            TM_Submit = 32,
        }
        /// <summary>
        /// Roles PC, PCA and PE all count as PC, and TL and TLA count as TL; any unlisted role
        /// leaves all three flags false.
        /// </summary>
        public Finish_VM()
        {
            switch (App.CurrentScopeContainer.role)
            {
                case TelbevexConstants.TelbevexRoles.PC:
                case TelbevexConstants.TelbevexRoles.PCA:
                case TelbevexConstants.TelbevexRoles.PE:
                    IsPC = true;
                    break;
                case TelbevexConstants.TelbevexRoles.TL:
                case TelbevexConstants.TelbevexRoles.TLA:
                    IsTL = true;
                    break;
                case TelbevexConstants.TelbevexRoles.TM:
                    IsTM = true;
                    break;
                default:
                    break;
            }
        }

        private bool _IsPC;
        private bool _IsTL;
        private bool _IsTM;
        private bool _CanRaise;
        private bool _CanRaiseAndAssign;
        private bool _CanFlagToPC;
        private bool _CanFlagToTL;
        private bool _HasAssignments;

        /// <summary>
        /// Starts false; the nullable type also lets null be stored and returned unchanged.
        /// </summary>
        private bool? _OpenActivityWhenRaised=false;

        public bool IsPC { get { return _IsPC; } set { _IsPC = value; RaisePropertyChanged("IsPC"); } }
        public bool IsTL { get { return _IsTL; } set { _IsTL = value; RaisePropertyChanged("IsTL"); } }
        public bool IsTM { get { return _IsTM; } set { _IsTM = value; RaisePropertyChanged("IsTM"); } }
        public bool CanRaise { get { return _CanRaise; } set { _CanRaise = value; RaisePropertyChanged("CanRaise"); } }
        public bool CanRaiseAndAssign { get { return _CanRaiseAndAssign; } set { _CanRaiseAndAssign = value; RaisePropertyChanged("CanRaiseAndAssign"); } }
        public bool CanFlagToPC { get { return _CanFlagToPC; } set { _CanFlagToPC = value; RaisePropertyChanged("CanFlagToPC"); } }
        public bool CanFlagToTL { get { return _CanFlagToTL; } set { _CanFlagToTL = value; RaisePropertyChanged("CanFlagToTL"); } }
        /// <summary>
        /// Setting true yields CanRaise false and CanRaiseAndAssign true, and setting false the
        /// reverse; until it is first set, both stay false.
        /// </summary>
        public bool HasAssignments
        {
            get { return _HasAssignments; }
            set
            {
                _HasAssignments = value;
                // "Raise and Assign" is only allowed if there are people assigned, "Raise" only if there are none
                CanRaise = (!value); 
                CanRaiseAndAssign = value;
            }
        }

        /// <summary>
        /// Set only through SetResult; until then it holds 0, which matches no named action.
        /// </summary>
        public FinishClickResult Result { get; private set; }
        /// <summary>
        /// Mapped from Result in SetResult. Flag and Submit give the same state for TL and TM. TL
        /// Raise and PC Raise-and-Assign both give PC_AllocatedTo_TL.
        /// </summary>
        public ActivityInstance.State ResultState { get; private set; }

        public bool? OpenActivityWhenRaised
        {
            get { return _OpenActivityWhenRaised; }
            set { _OpenActivityWhenRaised = value; RaisePropertyChanged("OpenActivityWhenRaised"); }
        }

        /// <summary>
        /// Result is stored first, then ResultState, and only then is the event raised, so
        /// listeners see both values together.
        /// </summary>
        public void SetResult(FinishClickResult result)
        {
            this.Result = result;
            switch (result)
            {
                // Several actions share a state; for example TM_Raise and TL_RaiseAndAssign both
                // give TL_AssignedTo_TM.
                case FinishClickResult.PC_Raise:
                    ResultState = ActivityInstance.State.PC_Created;
                    break;
                case FinishClickResult.PC_RaiseAndAssign:
                    ResultState = ActivityInstance.State.PC_AllocatedTo_TL;
                    break;
                case FinishClickResult.TL_Raise:
                    ResultState = ActivityInstance.State.PC_AllocatedTo_TL;
                    break;
                case FinishClickResult.TL_RaiseAndAssign:
                    ResultState = ActivityInstance.State.TL_AssignedTo_TM;
                    break;
                case FinishClickResult.TL_Flag:
                    ResultState = ActivityInstance.State.TM_FlaggedFor_TL;
                    break;
                case FinishClickResult.TL_Submit:
                    ResultState = ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL;
                    break;
                case FinishClickResult.TL_Complete:
                    ResultState = ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams;
                    break;
                case FinishClickResult.TM_Raise:
                    ResultState = ActivityInstance.State.TL_AssignedTo_TM;
                    break;
                case FinishClickResult.TM_Flag:
                    ResultState = ActivityInstance.State.TM_FlaggedFor_TL;
                    break;
                case FinishClickResult.TM_Submit:
                    ResultState = ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL;
                    break;
            }
            // A value with no case, such as one cast from an unexpected tag, leaves ResultState at
            // its previous value, but the event still fires.
            ControlStatusChanged?.Invoke(this, null);
        }
        public event EventHandler ControlStatusChanged;
    }
}
