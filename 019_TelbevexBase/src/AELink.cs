using System;

namespace Telbevex.Base
{
	/// <summary>
	/// Parsed representation of an Activity Exchange link.
	///
	/// Two schemes are understood. The native AE app scheme is <c>ae://proj_id/id/context</c>.
	/// The web form is <c>WebPrefix + proj_id/id/context[/stringparam]</c>,
	/// which is kept as the shareable, real-https form (link previews in other clients, universal
	/// links, the app-missing fallback). All fields come off the same /proj_id/id/context
	/// spine regardless of the prefix.
	/// </summary>
	public class AELink
	{
		public const string Scheme = "ae";
		public const string WebHost = "links.example";
		/// <summary>
		/// Matched without regard to case in TryParse. Changing it breaks the parsing of links that
		/// were already issued.
		/// </summary>
		public const string WebPrefix = "https://" + WebHost + "/m/";

		public int id { get; private set; }
		public int proj_id { get; private set; }
		public AELink.Contexts context { get; private set; }

		/// <summary>
		/// Optional freeform string carried on a link, after the context.
		/// </summary>
		public string stringparam { get; private set; }

		/// <summary>
		/// Which kind of object an activity link points at.
		/// </summary>
		public enum Targets
		{
			None = 0,
			Activity = 1,
			File = 2,
			SavedScope = 3
		}

		/// <summary>
		/// Maps object type numbers to link targets. Any type not listed gives None.
		/// </summary>
		public static Targets TargetForObjType(int objType)
		{
			switch (objType)
			{
				case (int)Objects.ObjTypes.ActivityInstance: return Targets.Activity;
				case (int)Objects.ObjTypes.BlobFile: return Targets.File;
				case (int)Objects.ObjTypes.PivotTreeSavedScope: return Targets.SavedScope;
				default: return Targets.None;
			}
		}

		/// <summary>
		/// Context for activity details.
		/// </summary>
		public enum Contexts
		{
			/// <summary>
			/// Fallback: open the matching pivot at the specific activity (object window).
			/// </summary>
			Unspecified = 0,
			/// <summary>
			/// Shortcut: open straight into the activity details editor (no object window first).
			/// </summary>
			ActivityDetails = 1,
			/// <summary>
			/// World object context, eg sent from a file or saved scope: open the object window.
			/// </summary>
			WorldObjectDetails = 2,
			/// <summary>
			/// Open the global search form with acttext pre-filled.
			/// </summary>
			Search = 3,
			/// <summary>
			/// Open the raise adhoc form seeded with the linked activity, a summary based on the current form
			/// and marked as a child of the current activity.
			/// </summary>
			RaiseAdhoc = 4,
			/// <summary>
			/// Open straight onto the dashboard. The target is a project, so id is
			/// irrelevant and ignored (0 by convention).
			/// </summary>
			Dashboard = 5,
			/// <summary>
			/// An access request.
			/// </summary>
			AccessRequest = 6,
		}

		/// <summary>
		/// Trivially construct a link, used when parsing
		/// </summary>
		private AELink()
		{
		}

		/// <summary>
		/// Construct a deep link from an AE or web url, otherwise throw
		/// </summary>
		/// <param name="url">Url as passed from the app</param>
		/// <exception cref="FormatException">Throws an exception if url is in wrong format</exception>
		public AELink(string url)
		{
			AELink link;
			if (!AELink.TryParse(url, out link))
			{
				throw new FormatException("Not an ActivityExchange link: '" + url + "'");
			}

			this.id = link.id;
			this.proj_id = link.proj_id;
			this.context = link.context;
			this.stringparam = link.stringparam;
		}

		/// <summary>
		/// Try and construct a deep link, otherwise return false.
		///
		/// Accepts the native app scheme (<c>ae://proj_id/id/context</c>) and the
		/// web form (<c>WebPrefix + proj_id/id/context[/stringparam]</c>),
		/// both carrying the same spine: proj_id, id, context [, stringparam].
		/// </summary>
		/// <param name="url">The url to parse.</param>
		/// <param name="link">The result of parsing, on success.</param>
		/// <returns>True, if it's one of ours. False, otherwise.</returns>
		public static bool TryParse(string url, out AELink link)
		{
			link = new AELink();

			if (string.IsNullOrWhiteSpace(url))
			{
				return false;
			}

			var trimmed = url.Trim();

			string path;
			if (trimmed.StartsWith(Scheme + "://", StringComparison.OrdinalIgnoreCase))
			{
				// Scheme.Length + 3 skips the "://".
				path = trimmed.Substring(Scheme.Length + 3);        // after "ae://"
			}
			else if (trimmed.StartsWith(WebPrefix, StringComparison.OrdinalIgnoreCase))
			{
				path = trimmed.Substring(WebPrefix.Length);          // after the web prefix
			}
			else
			{
				return false;
			}

			// Drop any query/fragment a sender may have bolted on.
			var cut = path.IndexOfAny(new[] { '?', '#' });
			if (cut >= 0)
			{
				path = path.Substring(0, cut);
			}

			// Leading, trailing and empty-edge slashes are ignored. Both proj_id and id are
			// required, and a missing or empty context means Unspecified (0).
			var parts = path.Trim('/').Split('/');
			if (parts.Length < 2)
			{
				return false;
			}

			int proj;
			// Negative or non-numeric numbers reject the whole link. Zero is accepted, as in
			// dashboard links.
			if (!Int32.TryParse(parts[0], out proj) || proj < 0)
			{
				return false;
			}

			int ai_id;
			if (!Int32.TryParse(parts[1], out ai_id) || ai_id < 0)
			{
				return false;
			}

			var context = 0;
			if (parts.Length > 2 && parts[2].Length > 0)
			{
				if (!Int32.TryParse(parts[2], out context) || context < 0)
				{
					return false;
				}
			}

			link.proj_id = proj;
			link.id = ai_id;
			// Any non-negative context parses, even one with no matching enum member, and it
			// carries through unchanged.
			link.context = (AELink.Contexts)context;
			// Everything after the context is a freeform string.
			link.stringparam = parts.Length > 3 && parts[3].Length > 0 ? Uri.UnescapeDataString(parts[3]) : null;

			return true;
		}

		/// <summary>
		/// True only for an actual activity (a deep-link id) link, otherwise false.
		/// </summary>
		public bool IsActivity
		{
			get { return (this.id > 0) && (this.context == Contexts.ActivityDetails); }
		}

		/// <summary>
		/// True for an object-context id (the unspecified fallback) - opens the world
		/// object window. Distinct from a genuinely unparsable link (TryParse returns
		/// false for those).
		/// </summary>
		public bool IsObject
		{
			// A link with id 0, such as a dashboard link, is neither an activity nor an object.
			get { return (this.id > 0) && (this.context == Contexts.Unspecified); }
		}

		/// <summary>
		/// Get the working url of the conversion service endpoint
		/// </summary>
		/// <param name="proj_id"></param>
		/// <param name="ai_id"></param>
		/// <returns></returns>
		public static string GetURL(int proj_id, int ai_id)
		{
			return AELink.GetURL(proj_id, ai_id, 0);
		}

		// Web url format: WebPrefix + proj_id/id/context
		public static string GetURL(int proj_id, int id, int context)
		{
			return AELink.WebPrefix + AELink.Path(proj_id, id, context);
		}

		public static string GetURL(int proj_id, int id, AELink.Contexts context)
		{
			return AELink.GetURL(proj_id, id, (int)context);
		}

		/// <summary>
		/// The native app-scheme form of a link: ae://proj_id/id/context.
		/// </summary>
		public static string NativeUrl(int proj_id, int id, int context)
		{
			return Scheme + "://" + AELink.Path(proj_id, id, context);
		}

		public static string NativeUrl(int proj_id, int id, AELink.Contexts context)
		{
			return AELink.NativeUrl(proj_id, id, (int)context);
		}

		/// <summary>
		/// The shared proj_id/id/context path spine common to both formats.
		/// </summary>
		private static string Path(int proj_id, int id, int context)
		{
			return $"{proj_id}/{id}/{context}";
		}

		/// <summary>
		/// Link to an activity.
		/// </summary>
		/// <param name="proj_id">Project id of the targeted project.</param>
		/// <param name="activity_id">Activity id to be targeted.</param>
		/// <returns>Absolute link to an activity.</returns>
		public static string ForActivity(int proj_id, int activity_id)
		{
			return AELink.GetURL(proj_id, activity_id, Contexts.ActivityDetails);
		}

		/// <summary>
		/// Link to a project's dashboard. The target is a project not an activity,
		/// so there is no id - context only, on the same spine.
		/// </summary>
		/// <param name="proj_id">Project id of the targeted project.</param>
		/// <returns>Absolute link opening straight onto that project's dashboard.</returns>
		public static string ForDashboard(int proj_id)
		{
			// 0 passes the id >= 0 check in TryParse and keeps IsActivity and IsObject false.
			return AELink.GetURL(proj_id, 0 /* no id - a project level target, not an activity */, Contexts.Dashboard);
		}

		/// <summary>
		/// Render an Activity Exchange access-request link in the https web
		/// form. Email is a web surface - mail clients linkify https but not the ae://
		/// scheme - so the invite buttons are plain https anchors rather than the app's native
		/// ae:// link, which only ever makes sense on the device. It is also the shareable
		/// real-https link for recipients without AE installed.
		/// </summary>
		public static string ForAccessRequest(int proj_id, int rel_id)
		{
			return AELink.GetURL(proj_id, rel_id, Contexts.AccessRequest);
		}

		/// <summary>
		/// Convert either url form to the https web form, for surfaces that must be
		/// https (email, in-app browser). An already-https link passes through; anything
		/// unparsable is returned unchanged rather than broken.
		/// </summary>
		public static string ToWebUrl(string url)
		{
			AELink link;
			if (!AELink.TryParse(url, out link))
			{
				return url;
			}

			return link.ToWebUrl();
		}

		/// <summary>
		/// Convert either url form to the native ae:// scheme, for in-app dispatch. An ae://
		/// link passes through; unparsable input is returned unchanged.
		/// </summary>
		public static string ToNativeUrl(string url)
		{
			AELink link;
			if (!AELink.TryParse(url, out link))
			{
				return url;
			}

			return link.ToUrl();
		}

		/// <summary>
		/// This link, rendered in the native ae:// scheme for in-app dispatch.
		/// </summary>
		public string ToUrl()
		{
			return AELink.NativeUrl(this.proj_id, this.id, (int)this.context) + this.ParamSuffix;
		}

		/// <summary>
		/// This link, rendered as the https web form (shareable/email-safe).
		/// </summary>
		public string ToWebUrl()
		{
			return AELink.GetURL(this.proj_id, this.id, (int)this.context) + this.ParamSuffix;
		}

		private string ParamSuffix
		{
			// Escaped so that a '/' or '?' in the param does not split the path on the next parse.
			get { return this.stringparam != null ? "/" + Uri.EscapeDataString(this.stringparam) : ""; }
		}

		/// <summary>
		/// Same as ToUrl() but for those that don't like consistency.
		/// </summary>
		public override string ToString()
		{
			return this.ToUrl();
		}
	}
}
