namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>
/// What the pre-open draft check
/// decided to do with a Draft before the Edit form opens. Returned by
/// <see cref="ActivityDetails_VM.CheckDraftBeforeOpening"/>.
/// </summary>
public enum DraftOpenAction {
	/// <summary>
	/// None is the first member and so has the value 0, the default. The Delete members are
	/// distinct outcomes and can be told apart by their names.
	/// </summary>
	None,
	Ask,
	DeleteExpired,
	DeleteCannotEdit,
	DeleteNothingFits,
	DeleteNothingToRestore
}
