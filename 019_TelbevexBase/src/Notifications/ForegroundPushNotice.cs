namespace Telbevex.Base.Notifications;

#region Using Directives

using System;
using System.Collections.Generic;
#endregion

/// <summary>
/// One push notification the user should see, ready to show.
/// </summary>
public sealed record ForegroundPushNotice(int Id, string Title, string Body, IReadOnlyDictionary<string, string> Extras);

/// <summary>
/// Pure decisions about notifications delivered while the app is open.
/// </summary>
public static class ForegroundPushRules
{
	#region Public Methods

    /// <summary>
	/// True when the data describes an ActivityExchange notification.
	/// </summary>
	public static bool IsAeTap(IReadOnlyDictionary<string, string> extras)
	{
		// Either key is enough. The values are not looked at.
		return extras.ContainsKey("notificationType") || extras.ContainsKey("activityId");
	}

    /// <summary>
	/// Decides whether an inbound notification should be displayed, and
	/// with what words.
	/// 
	/// A notification carrying neither a title nor a body has nothing to
	/// show, and is not displayed. A missing title falls back to the
	/// app's name; a missing body stays empty.
	/// </summary>
	public static ForegroundPushNotice Build(IReadOnlyDictionary<string, string> data, string title, string body)
	{
		bool hasTitle = !String.IsNullOrWhiteSpace(title);
		bool hasBody = !String.IsNullOrWhiteSpace(body);
		if (!hasTitle && !hasBody)
		{
			// Null rather than a notice, so callers must check for it before showing anything.
			return null;
		}
		Dictionary<string, string> extras = new();
		foreach (KeyValuePair<string, string> pair in data)
		{
			string key = pair.Key, value = pair.Value;
			// Entries with an empty key or a null value are dropped.
			if (!String.IsNullOrEmpty(key) && value is not null)
			{
				extras[key] = value;
			}
		}
		if (hasTitle)
		{
			// TryAdd keeps any "title" or "body" that the data already carries, so the payload's
			// own value wins over the argument.
			extras.TryAdd("title", title);
		}
		if (hasBody)
		{
			extras.TryAdd("body", body);
		}
		// The extras keep only a title that is really present, while the shown title falls back to
		// FallbackTitle.
		return new ForegroundPushNotice(NotificationId(data, title, body), hasTitle ? title : FallbackTitle, hasBody ? body : null, extras);
	}

	/// <summary>
	/// Derives the identifier for a notification sent while the app is
	/// open, so that the same notification always gets the same
	/// identifier.
	///
	/// A positive activity identifier is used as it is. Otherwise a key is
	/// built from the relationship identifier, or failing that from the
	/// notification's type, sub type, project, team and words, and hashed
	/// into a negative number, so it cannot collide with an activity
	/// identifier.
	/// </summary>
	static int NotificationId(IReadOnlyDictionary<string, string> data, string title, string body)
	{
		string Get(string key) { return data.TryGetValue(key, out string value) ? value : ""; }
		// An activity identifier that does not parse, or is not positive, falls through to the
		// hashed key.
		if (data.TryGetValue("activityId", out string idText) && int.TryParse(idText, out int idValue) && idValue > 0)
		{
			return idValue;
		}
		int relId;
		// A present but non positive identifier names no row, so it falls
		// through to the words.
		string key = int.TryParse(Get("relId"), out relId) && relId > 0
			? $"rel:{relId}"
			: $"type:{Get("notificationType")}|sub:{Get("notificationSubType")}|project:{Get("projectId")}|team:{Get("teamId")}|title:{title}|body:{body}";
		// FNV-1a over the key's characters.
		uint hash = 2166136261;
		foreach (char ch in key)
		{
			hash ^= ch;
			// The multiply wraps in uint arithmetic, since the code runs unchecked by default.
			hash *= 16777619;
		}
		// The mask keeps 30 bits, 0 to 1073741823, so the result lies between -1073741824 and -1.
		// It is never zero or positive. For example, a masked 0 gives -1.
		return -((int)(hash & 0x3FFFFFFF)) - 1;
	}
	#endregion

	public const string FallbackTitle = "ActivityExchange";
}
