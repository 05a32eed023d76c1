namespace Telbevex.Base.Notifications;

#region Using Directives

#endregion


/// <summary>
/// Pure decisions about stored notification preferences.
/// </summary>
public static class NotificationPreferenceRules
{
	#region Public Methods

    /// <summary>
	/// Reads the types a stored channel preference enables.
	/// A missing or zero preference defaults to every type.
	/// </summary>
	public static NotificationType DecodeTypes(double? stored)
	{
		// The cast truncates toward zero, so a stored value of 5.9 reads as 5 and 0.5 reads as
		// zero, which gives every type.
		if (stored is not null && (int)stored != 0)
		{
			// The stored value can carry the web request bit, and it is cleared before the number
			// is read as types.
			return (NotificationType)((int)stored & ~WebRequestBit);
		}
		return NotificationType.All;
	}

    /// <summary>
	/// Reads the sub types a stored channel preference enables.
	/// A missing or zero preference defaults to every sub type.
	/// </summary>
	public static NotificationSubType DecodeSubTypes(double? stored)
	{
		if (stored is not null && (int)stored != 0)
		{
			return (NotificationSubType)((int)stored & ~WebRequestBit);
		}
		return NotificationSubType.All;
	}

    /// <summary>
	/// True when a stored preference includes a type. The default, when
	/// nothing is stored, includes all.
	/// </summary>
	public static bool IsTypeEnabled(double? stored, NotificationType type)
	{
		// A combined type is enabled only when every one of its bits is enabled.
		return (DecodeTypes(stored) & type) == type;
	}

    /// <summary>
	/// True when a stored preference includes a sub type. None is always
	/// enabled.
	/// </summary>
	public static bool IsSubTypeEnabled(double? stored, NotificationSubType subType)
	{
		// A zero sub type is always enabled, whatever is stored.
		return (int)subType == 0 || (DecodeSubTypes(stored) & subType) == subType;
	}
	#endregion

	/// <summary>
	/// Bit 7. It is cleared before the stored value is read as types or sub types.
	/// </summary>
	private const int WebRequestBit = 128;
}
