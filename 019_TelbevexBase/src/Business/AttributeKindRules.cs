using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;
using DA = Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The one set of rules for what an administrator may do with the kinds of
    /// an activity's fields.
    /// </summary>
    public static class AttributeKindRules
    {
        /// <summary>The label shown for the "no default" choice of a pick-list default.</summary>
        public const string NoDefaultLabel = "(no default)";

        /// <summary>The field kinds an administrator may create.</summary>
        public static readonly IReadOnlyList<DA.DataTypes> Offered = new[]
        {
            DA.DataTypes.String,
            DA.DataTypes.Numeric,
            DA.DataTypes.Boolean,
            DA.DataTypes.PickList,
            DA.DataTypes.Date,
            DA.DataTypes.Hyperlink,
            DA.DataTypes.Barcode,
            DA.DataTypes.GeoCoords,
        };

        /// <summary>True when a field of this kind can be created.</summary>
        public static bool CanCreate(DA.DataTypes kind) => Offered.Contains(kind);

        /// <summary>The kind's display name, falling back to the enum's name for a
        /// kind without one.</summary>
        public static string Name(DA.DataTypes t) => t switch
        {
            DA.DataTypes.String => "Text",
            DA.DataTypes.Numeric => "Number",
            DA.DataTypes.Boolean => "Yes / no",
            DA.DataTypes.PickList => "Pick list",
            DA.DataTypes.Date => "Date",
            DA.DataTypes.Hyperlink => "Web link",
            DA.DataTypes.Barcode => "Barcode",
            DA.DataTypes.GeoCoords => "Map location",
            DA.DataTypes.Currency => "Money",
            DA.DataTypes.Time => "Time",
            _ => t.ToString(),
        };

        /// <summary>
        /// True when changing a field from one kind to another will leave the
        /// answers already captured readable.
        ///
        /// Text and a pick list are both stored as text, so only those two cross
        /// over.
        /// </summary>
        public static bool CanChange(DA.DataTypes from, DA.DataTypes to)
            => from == to
            || (from == DA.DataTypes.String && to == DA.DataTypes.PickList)
            || (from == DA.DataTypes.PickList && to == DA.DataTypes.String);

        /// <summary>The offered kinds a field may become, its current kind first.</summary>
        public static IReadOnlyList<DA.DataTypes> ChoicesFor(DA.DataTypes from)
            => Offered
                .Where(t => CanChange(from, t))
                .OrderBy(t => t == from ? 0 : 1)
                .ToList();

        /// <summary>What the screen says about changing this field's kind.</summary>
        public static string EditNote(DA.DataTypes from)
            => CanChange(from, from) && (from == DA.DataTypes.String || from == DA.DataTypes.PickList)
                ? "Text and Pick list can change into each other. Other kinds are fixed once the field exists."
                : Refusal(from);

        /// <summary>The ids of the system attributes <see cref="ClearedOnKindChange"/>
        /// names, as stored (1001 plus the index).</summary>
        public static IReadOnlyList<int> ClearedSystemAttIds(DA.DataTypes from, DA.DataTypes to)
            => ClearedOnKindChange(from, to).Select(i => 1001 + (int)i).ToList();

        /// <summary>What saving must clear on a field when its kind changes: the
        /// pick-list values when leaving a pick list, and the default when the new
        /// kind offers it differently.
        ///
        /// Empty when the kind is not changing or may not change.</summary>
        public static IReadOnlyList<DA.SysAttIdx> ClearedOnKindChange(DA.DataTypes from, DA.DataTypes to)
        {
            var cleared = new List<DA.SysAttIdx>();
            // An allowed change between two kinds other than Text and Pick list cannot happen, so
            // this guard leaves the list empty for every refused pair as well as for no change.
            if (from == to || !CanChange(from, to)) return cleared;
            // The choices are only cleared when leaving a pick list; going from Text to Pick list
            // keeps whatever was stored there.
            if (from == DA.DataTypes.PickList) cleared.Add(DA.SysAttIdx.PickListValues);
            // The default is cleared only when the old kind had a default editor and the new kind
            // offers a different one. Pick list to Text moves from Choice to None, so the default
            // is cleared; Text to Pick list keeps it, because Text had none.
            if (DefaultEditorFor(from) != DefaultEditor.None && DefaultEditorFor(to) != DefaultEditorFor(from))
                cleared.Add(DA.SysAttIdx.DefaultValue);
            return cleared;
        }

        /// <summary>The sentence shown when a field's kind may not change.</summary>
        public static string Refusal(DA.DataTypes from)
            => $"A {Name(from)} field keeps its kind: changing it would leave the"
             + " answers already captured unreadable. Make a new field instead.";

        /// <summary>
        /// What changing a field's kind will do to the answers already captured,
        /// or the refusal when the change is not allowed. Empty when the kind is
        /// not changing; when the captured answers are not known, the general
        /// sentence is given.
        /// </summary>
        public static string ChangePreview(DA.DataTypes from, DA.DataTypes to,
            IEnumerable<string> capturedValues, string pickListValues)
        {
            if (from == to) return "";
            if (!CanChange(from, to)) return Refusal(from);

            // Only Text and Pick list reach this point, so here the change is Pick list to Text
            // and every later line handles Text to Pick list.
            if (to == DA.DataTypes.String)
            {
                // A null list means the answers are not known, which is different from an empty
                // list, where the count of zero is reported.
                if (capturedValues == null)
                    return "Answers already captured stay as they are, as text. The choices are no longer offered.";
                // Blank or whitespace answers are not counted as captured.
                var captured = capturedValues.Count(v => !string.IsNullOrWhiteSpace(v));
                return captured == 0
                    ? "No answers are captured yet. The choices are no longer offered."
                    : AttributeSetText.Plural(captured, "answer", "answers")
                        + " already captured stay as they are, as text. The choices are no longer offered.";
            }
            // When the answers are known, those that match no choice are counted with the same
            // rules NotInChoices uses: case is ignored, blanks are skipped and spaces are trimmed.
            if (capturedValues == null) return "Answers already captured that are not one of the choices stay as they are, and show as an extra choice on their activity.";
            var notChosen = NotInChoices(capturedValues, pickListValues);
            return notChosen == 0
                ? "Every answer already captured is one of the choices."
                : AttributeSetText.Plural(notChosen, "answer", "answers") + " already captured "
                    + (notChosen == 1 ? "is" : "are")
                    + " not one of the choices. They stay as they are, and show as an extra choice on their activity.";
        }

        /// <summary>How this kind's default is to be offered on screen.</summary>
        public enum DefaultEditor { None, Choice, Tick }

        /// <summary>What kind of default editor to show for a field of this kind.</summary>
        public static DefaultEditor DefaultEditorFor(DA.DataTypes kind) => kind switch
        {
            DA.DataTypes.PickList => DefaultEditor.Choice,
            DA.DataTypes.Boolean => DefaultEditor.Tick,
            _ => DefaultEditor.None,
        };

        /// <summary>One of the values a field's default may be.</summary>
        /// <param name="Value">Stored as the field's default value (empty for none).</param>
        /// <param name="Label">How the list shows it.</param>
        public sealed record DefaultChoice(string Value, string Label)
        {
            /// <summary>
            /// ToString returns the label, so a list control that shows its items' text shows the
            /// label and not the stored value.
            /// </summary>
            public override string ToString() => Label;
        }

        /// <summary>The choices a pick-list field's default offers: the unset choice
        /// first, then each ';'-separated entry of the pick-list values - skipping
        /// blank entries and repeats - and finally the current default if it is not
        /// among the choices (shown, not lost).</summary>
        public static IReadOnlyList<DefaultChoice> DefaultChoices(string pickListValues, string currentDefault)
        {
            var list = new List<DefaultChoice> { new DefaultChoice("", NoDefaultLabel) };
            // The empty string is seeded so that no entry or current default can add a second "no
            // default" choice.
            var seen = new HashSet<string>(StringComparer.Ordinal) { "" };
            foreach (var part in (pickListValues ?? "").Split(';'))
            {
                // Repeats are matched exactly, by case and by spaces, so "A" and "a " both appear.
                // A part is kept untrimmed and is stored as the default exactly as it was written.
                if (part.Trim().Length == 0 || !seen.Add(part)) continue;
                list.Add(new DefaultChoice(part, part));
            }
            // A current default that is missing from the choices gets its own labelled entry, so
            // opening the editor does not silently drop it.
            if (!string.IsNullOrEmpty(currentDefault) && seen.Add(currentDefault))
                list.Add(new DefaultChoice(currentDefault, currentDefault + " (not one of the choices)"));
            return list;
        }

        /// <summary>True for a stored default of "1" or "true" (any case, surrounding
        /// spaces ignored). Any other stored value, and none, is false.</summary>
        public static bool TickDefault(string stored)
            => stored?.Trim() == "1" || string.Equals(stored?.Trim(), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>The value to store for a ticked or cleared Boolean default.</summary>
        public static string TickValue(bool ticked) => ticked ? "1" : "0";

        /// <summary>How many of the given values are not one of the pick-list's
        /// choices (blanks ignored, comparison ignores case).</summary>
        public static int NotInChoices(IEnumerable<string> values, string pickListValues)
        {
            // The choices are trimmed and compared ignoring case, so a stored "red " still counts
            // as the choice "Red".
            var choices = new HashSet<string>(
                PickListFormat.SplitChoices(pickListValues).Select(c => c.Trim()),
                StringComparer.OrdinalIgnoreCase);
            return values.Count(v => !string.IsNullOrWhiteSpace(v) && !choices.Contains(v.Trim()));
        }
    }
}
