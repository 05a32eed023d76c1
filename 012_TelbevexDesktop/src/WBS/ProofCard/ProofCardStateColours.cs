using System.Collections.Generic;
using System.Windows.Media;
using Telbevex.Desktop.Themes;

namespace Telbevex.Desktop.WBS.ProofCard
{
	/// <summary>
	/// The palette of the Work Package Proof Card ladder, by work package state.
	/// Resolution goes through ThemeManager, so the active theme supplies the colour.
	/// </summary>
	internal static class ProofCardStateColours
	{
		/// <summary>A step on the ladder: its label, its theme token and the states it covers.</summary>
		public sealed record RungDef(string Label, string Token, int[] States);

		/// <summary>
		/// The seven rungs of the ladder, in order from least to most advanced.
		/// </summary>
		public static readonly IReadOnlyList<RungDef> MainRungs = new[]
		{
			new RungDef("not started",                  "Status.Planned",           new[] { 1 }),
			new RungDef("allocated to execution team",  "Status.Allocated",         new[] { 10 }),
			new RungDef("assigned to a team member",    "Status.InProgress",        new[] { 2 }),
			new RungDef("done, awaiting TL check",      "Status.Done",              new[] { 3 }),
			new RungDef("with the sign-off teams",      "Status.AwaitingSignOff",   new[] { 11 }),
			new RungDef("sign-offs done, awaiting acceptance", "Status.AwaitingFinal", new[] { 6 }),
			new RungDef("accepted by project control",  "Status.Approved",          new[] { 7 })
		};

		/// <summary>
		/// The states grouped apart from the work: the package is returned, failed, flagged,
		/// escalated or needs review again. One token serves all of them.
		/// </summary>
		public static readonly RungDef ExceptionRung = new RungDef(
			"returned, flagged or escalated",
			"Status.Exception",
			new[] { 9, 8, 4, 5, 15 });

		/// <summary>The phrase to use for each exception state, keyed by value.</summary>
		public static readonly IReadOnlyDictionary<int, string> ExceptionStateLabels =
			new Dictionary<int, string>
			{
				[9]  = "returned by the team leader",
				[8]  = "failed by a sign-off team or project control",
				[4]  = "flagged by the team member",
				[5]  = "escalated to project control",
				[15] = "needs review again"
			};

		// Union of MainRungs and ExceptionRung, keyed by state, built once.
		private static readonly Dictionary<int, RungDef> _byState = Build();

		// Resolved brushes cached by token name.
		private static readonly Dictionary<string, Brush> _brushByToken = new Dictionary<string, Brush>();

		/// <summary>The rung a state belongs to, or the first rung for values outside the ladder.</summary>
		public static RungDef RungFor(int state)
		{
			// Unknown states fall back to "not started", so a new state value never throws here.
			return _byState.TryGetValue(state, out RungDef rung) ? rung : MainRungs[0];
		}

		/// <summary>The plain-English status phrase for a state, for tooltips and SR labels.</summary>
		public static string LabelFor(int state)
		{
			return RungFor(state).Label;
		}

		/// <summary>
		/// The brush for a state, resolved through the active theme.
		/// </summary>
		public static Brush BrushFor(int state)
		{
			return BrushForToken(RungFor(state).Token);
		}

		/// <summary>
		/// Cached per token for the lifetime of the process, so a theme switch after first use
		/// keeps the earlier brush. Not locked: meant for the UI thread.
		/// </summary>
		private static Brush BrushForToken(string token)
		{
			if (!_brushByToken.TryGetValue(token, out Brush brush))
			{
				_brushByToken[token] = brush = ThemeManager.Brush(token);
			}
			return brush;
		}

		private static Dictionary<int, RungDef> Build()
		{
			// Main rungs go in first and exception states after, so an exception state listed in
			// both maps to the exception rung.
			var map = new Dictionary<int, RungDef>();
			foreach (RungDef rung in MainRungs)
			{
				foreach (int state in rung.States)
				{
					map[state] = rung;
				}
			}
			foreach (int state in ExceptionRung.States)
			{
				map[state] = ExceptionRung;
			}
			return map;
		}
	}
}
