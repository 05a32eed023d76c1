using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    /// <summary>
    /// The one place where a section's columns, labels and set group headers are decided,
    /// so the app window, the PDF, the preview and the portal cannot drift apart.
    ///
    /// A set is drawn as a group header above its questions, not as one full width title
    /// per question. Several questions can share one line.
    /// </summary>
    public static class SectionLayoutRules
    {
        /// <summary>
        /// Zero is the stored value for Auto; Normalise maps anything outside one to three back to
        /// it.
        /// </summary>
        public const int Auto = 0;
        public const int MaxColumns = 3;
        /// <summary>What Auto means today. A screen may widen this, as desktop does.</summary>
        public const int AutoColumns = 1;

        /// <summary>Keep the question readable. A narrower pair keeps its answer below.</summary>
        public const double LabelMinWidth = 200;
        /// <summary>
        /// With a label of 200, a gap of 5 and an editor of 128 the narrowest side by side pair is
        /// 333.
        /// </summary>
        public const double LabelGap = 5;
        public const double EditorMinWidth = 128;

        /// <summary>The narrowest a label + gap + editor pair stays side by side.</summary>
        public const double MinPairWidth = LabelMinWidth + LabelGap + EditorMinWidth;

        /// <summary>Space between two columns. Shared so every layout can be measured the same way.</summary>
        public const double ColumnGap = 28;

        /// <summary>
        /// Below the width of two pairs and the gap between them, the label sits above its
        /// editor.
        /// </summary>
        public const double StackLabelsBelow = 2 * MinPairWidth + ColumnGap;

        /// <summary>
        /// Most columns a PDF page carries.
        /// </summary>
        public const int PdfColumnCap = 2;

        /// <summary>
        /// Widest a pick list editor and a date or time editor are drawn.
        /// </summary>
        public const double PickListMaxWidth = 360;
        public const double DateMaxWidth = 240;

        /// <summary>
        /// A set shorter than this fraction of the page wants to stay whole. Where it also fits
        /// on what is left of the page it is held back whole rather than split at the bottom.
        /// </summary>
        public const double ShortSetPageFraction = 0.25;

        /// <summary>
        /// Word a set's comments are drawn under.
        /// </summary>
        public const string CommentsLabel = "Comments";

        /// <summary>
        /// The widest a row's editor keeps. Null where nothing caps it.
        /// </summary>
        public static double? EditorMaxWidth(DataAtt.DataTypes type)
            => type switch
            {
                DataAtt.DataTypes.PickList => PickListMaxWidth,
                DataAtt.DataTypes.Date or DataAtt.DataTypes.Time => DateMaxWidth,
                _ => null
            };

        /// <summary>Setting values in selector order: Auto, then one to three columns.</summary>
        public static readonly int[] SettingValues = { Auto, 1, 2, MaxColumns };

        /// <summary>
        /// Out of range settings, including negatives and anything above three, read as Auto rather
        /// than being clamped, so a stored 4 shows as Auto, not as three columns.
        /// </summary>
        public static int Normalise(int setting)
            => setting is >= 1 and <= MaxColumns ? setting : Auto;

        /// <summary>
        /// Columns a section will show.
        ///
        /// Auto's one column is <see cref="AutoColumns"/>. The width limits the result to as
        /// many label and editor pairs as fit; a width of zero or less means one column.
        ///
        /// <paramref name="cap"/> holds the result to what a host can draw, because a setting
        /// for one wider host must not reach a narrower one.
        ///
        /// Per-row sign-offs make a column carry three things, so where any row is signed off
        /// a section stays on one column.
        /// </summary>
        public static int ColumnsToShow(int setting, double width, bool hasRowSignoffs, int cap = MaxColumns)
        {
            // Sign-offs win over setting, width and cap alike, so the stored setting is left
            // untouched and comes back once sign-offs are off.
            if (hasRowSignoffs) return AutoColumns;

            // Auto resolves to AutoColumns here, so any widening for Auto has to be done by the
            // host before the call.
            var chosen = Normalise(setting) == Auto ? AutoColumns : Normalise(setting);
            // Adding one gap to the width counts n pairs with n - 1 gaps between them: 694 fits
            // two pairs ((694 + 28) / (333 + 28) = 2), 693 fits only one.
            var byWidth = width > 0 ? (int)Math.Floor((width + ColumnGap) / (MinPairWidth + ColumnGap)) : AutoColumns;
            // A cap of zero or less is lifted to one column so that a host with a bad cap still
            // draws something.
            var raised = Math.Min(Math.Min(chosen, byWidth), Math.Max(AutoColumns, cap));
            // Narrow widths give a byWidth of zero, and this floor keeps the result at one column.
            return Math.Max(AutoColumns, raised);
        }

        /// <summary>
        /// Whether the label goes above its editor because a column is too narrow for them
        /// side by side. Every other width shows what the author chose. A width of zero or
        /// less means the host could not measure, and the side by side layout stands.
        /// </summary>
        public static bool StacksLabels(double width) => width > 0 && width < StackLabelsBelow;

        /// <summary>
        /// Whether this question spans the section instead of taking a column: a header drawn
        /// as a group caption, comments that read as running text, and a block that needs the
        /// whole band.
        /// </summary>
        public static bool Spans(DataAtt.DataTypes type, bool isCaption, bool isComments = false)
            => isCaption || isComments || type == DataAtt.DataTypes.SetHeader || DataRowRules.IsFullWidthBlock(type);

        /// <summary>
        /// Questions read left to right, then the next line. A spanning question owns its
        /// line, and the questions around it fill the columns.
        /// </summary>
        public static List<List<int>> Lines(IReadOnlyList<bool> spans, int columns)
        {
            var lines = new List<List<int>>();
            if (spans == null || spans.Count == 0)
            {
                return lines;
            }

            // Zero or negative columns behave as one column, so every question gets a line of its
            // own.
            var cols = Math.Max(AutoColumns, columns);
            List<int>? line = null;
            for (var i = 0; i < spans.Count; i++)
            {
                if (spans[i])
                {
                    // A spanning question is a line by itself and breaks the line in progress, so
                    // the next question starts a fresh line even if the last one had room.
                    lines.Add(new List<int> { i });
                    line = null;
                    continue;
                }

                // With two columns and spans F,F,T,F this gives [0,1], [2], [3].
                if (line == null || line.Count >= cols)
                {
                    line = new List<int>();
                    lines.Add(line);
                }
                line.Add(i);
            }
            return lines;
        }

        /// <summary>
        /// Whether each line holds the next with it rather than starting one the reader has to
        /// turn a page for. Two cases stay together: a line holding a group caption, which
        /// without its first question is a heading over nothing; and a line followed by a
        /// comments question.
        /// </summary>
        public static bool[] KeepWithNext(IReadOnlyList<List<int>> lines,
            IReadOnlyList<bool> isCaption, IReadOnlyList<bool> isComments)
        {
            // The last line always stays false, since there is nothing after it to keep with.
            var keep = new bool[lines?.Count ?? 0];
            for (var l = 0; l + 1 < keep.Length; l++)
            {
                // Indexes past the end of a flag list count as false, so a short list is read as
                // unflagged rather than throwing.
                var first = lines![l].Any(i => i < isCaption.Count && isCaption[i]);
                var next = lines[l + 1].Any(i => i < isComments.Count && isComments[i]);
                keep[l] = first || next;
            }
            return keep;
        }

        /// <summary>
        /// Lines grouped into runs that must stay together: a run ends at the first line that
        /// does not keep with the next.
        /// </summary>
        public static List<List<int>> KeepTogetherRuns(IReadOnlyList<bool> keepWithNext)
        {
            var runs = new List<List<int>>();
            List<int>? current = null;
            for (var l = 0; l < (keepWithNext?.Count ?? 0); l++)
            {
                (current ??= new List<int>()).Add(l);
                // A run closes on its first false flag, so each run is a chain of true flags
                // ending in one false.
                if (!keepWithNext![l]) { runs.Add(current); current = null; }
            }
            // Only reached when the last flag is true, which KeepWithNext never sets but other
            // callers could.
            if (current != null && current.Count > 0) runs.Add(current);
            return runs;
        }

        /// <summary>
        /// Whether a set is short enough to hold whole. A set taller than a page has to break
        /// somewhere, so the switch is off for it.
        /// </summary>
        public static bool IsShortSet(double setHeight, double pageHeight)
            => pageHeight > 0 && setHeight > 0 && setHeight <= pageHeight * ShortSetPageFraction;

        /// <summary>
        /// The caption a line repeats when its set is carried on to the next page, so the
        /// reader is never left on a column of questions with no heading over them.
        /// </summary>
        public static string ContinuedCaption(string caption) => caption.Trim() + " (continued)";

        /// <summary>
        /// The block each line carries, from the first of its questions that has one. Zero
        /// where none of them has one.
        /// </summary>
        public static int[] LinePlacements(IReadOnlyList<List<int>> lines, IReadOnlyList<int> rowPlacement)
        {
            var placements = new int[lines?.Count ?? 0];
            for (var l = 0; l < placements.Length; l++)
            {
                foreach (var r in lines![l])
                {
                    // Rows whose index is past rowPlacement or whose placement is zero are
                    // skipped, so the line takes the first non-zero block it finds, in column
                    // order.
                    if (r < rowPlacement.Count && rowPlacement[r] != 0) { placements[l] = rowPlacement[r]; break; }
                }
            }
            return placements;
        }

        /// <summary>
        /// The keep-with-next flags with every line of a short set held to the next, so a
        /// short set is not split across a page.
        /// </summary>
        public static bool[] KeepShortSetsTogether(IReadOnlyList<bool> keepWithNext, IReadOnlyList<int> linePlacement,
            IReadOnlyList<double> lineHeights, double pageHeight)
        {
            var keep = keepWithNext?.ToArray() ?? Array.Empty<bool>();
            // Only as far as all three lists reach; flags beyond that are copied through
            // unchanged.
            var limit = Math.Min(keep.Length, Math.Min(linePlacement?.Count ?? 0, lineHeights?.Count ?? 0));
            for (var l = 0; l < limit;)
            {
                var placement = linePlacement![l];
                // Lines with no block are never joined to a set here; their flags stay as given.
                if (placement == 0) { l++; continue; }

                // A set is a run of consecutive lines with the same placement; the same placement
                // seen again after a break is measured as a new set.
                var end = l;
                while (end + 1 < limit && linePlacement[end + 1] == placement) end++;

                var height = 0.0;
                // The set's height is the sum of its line heights: lines of 40, 60 and 50 give
                // 150, which is short on a page of 600 or more (600 * 0.25 = 150).
                for (var i = l; i <= end; i++) height += lineHeights![i];
                if (IsShortSet(height, pageHeight))
                {
                    // The set's last line is left as it was, so a short set holds itself together
                    // without being tied to whatever follows it.
                    for (var i = l; i < end; i++) keep[i] = true;
                }
                l = end + 1;
            }
            return keep;
        }

        /// <summary>
        /// The caption row a line repeats at the top of a page it starts on, or negative where
        /// there is none to repeat or the line already opens with the caption.
        /// </summary>
        public static int ContinuedCaptionRow(IReadOnlyList<List<int>> lines, IReadOnlyList<int> rowPlacement,
            IReadOnlyList<bool> rowIsDrawnCaption, int line)
        {
            // Line zero never repeats a caption, because it is already the first line.
            if (lines == null || line <= 0 || line >= lines.Count || lines[line].Count == 0)
            {
                return -1;
            }

            // Only the line's first question decides, so a caption sitting later in the same line
            // is not treated as opening it.
            var first = lines[line][0];
            if (first >= rowPlacement.Count)
            {
                return -1;
            }

            var set = rowPlacement[first];
            if (set == 0 || (first < rowIsDrawnCaption.Count && rowIsDrawnCaption[first]))
            {
                return -1;
            }

            // Walks back to the nearest drawn caption of the same set; a set whose caption was not
            // drawn, such as one repeating the section title, gets nothing repeated.
            for (var i = first - 1; i >= 0; i--)
            {
                if (i < rowPlacement.Count && rowPlacement[i] == set
                    && i < rowIsDrawnCaption.Count && rowIsDrawnCaption[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public static GroupedLabel LabelFor(DataAtt da)
        {
            // Only the header and verbose text are carried; the first two GroupedLabel arguments
            // are always null here.
            var header = DataRowRules.HeaderFor(da);
            return new GroupedLabel(null, null, header.Header, header.Verbose);
        }

        public static bool IsSetHeader(DataAtt? da)
            => da != null && da.C == DataAtt.DataTypes.SetHeader;

        /// <summary>
        /// True where a set group header carries a comments question with it.
        /// </summary>
        public static bool HasComments(DataAtt? da)
            => da != null && IsSetHeader(da) && da.HasComments();

        /// <summary>
        /// What the set is called. An explicit caption wins; otherwise the set's name.
        /// </summary>
        public static string SetCaption(DataAtt da)
            => string.IsNullOrWhiteSpace(da.D) ? (da.SetName ?? string.Empty).Trim() : da.D.Trim();

        /// <summary>
        /// Whether a set header's caption restates the word the section is already known by.
        /// Compared folded, so differences of case and punctuation still count as the same
        /// word, and a section which is not titled says nothing.
        /// </summary>
        public static bool CaptionRepeatsSection(DataAtt? da, string? sectionHeader)
        {
            if (!IsSetHeader(da) || string.IsNullOrWhiteSpace(sectionHeader))
            {
                return false;
            }
            // For example "Site-Checks" and "site checks" both fold to SITECHECKS and count as a
            // repeat.
            return Fold(SetCaption(da!)) == Fold(sectionHeader);
        }

        /// <summary>
        /// Only letters and digits survive, so text made entirely of punctuation folds to an empty
        /// string.
        /// </summary>
        private static string Fold(string s)
            => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

        /// <summary>
        /// The line drawn under a question's name, or null where it adds nothing.
        ///
        /// What is shown is the text that differs from what is already on the screen: the
        /// section caption, the placement title, and the set's name. Compared folded, so
        /// differences of case and punctuation still count as the same words.
        /// </summary>
        public static string? SecondLine(string? verbose, string? sectionHeader, string? placementLabel, string? setName = null)
        {
            if (string.IsNullOrWhiteSpace(verbose))
            {
                return null;
            }

            // Nothing is added to the verbose text; when it is kept it is returned exactly as
            // given, untrimmed.
            var folded = Fold(verbose!);
            if (folded.Length == 0)
            {
                // Verbose text with no letters or digits would fold to empty and could never
                // match, so it is shown as given.
                return verbose;
            }

            // A set keeps its group name in SetName, and the placement title still carries it
            // when a set sits in an unnamed grid. Both are the same word as the set above the
            // question, so the second line would repeat it a row under its own heading.
            foreach (var supplied in new[] { sectionHeader, placementLabel, setName })
            {
                if (!string.IsNullOrWhiteSpace(supplied) && Fold(supplied!) == folded)
                {
                    return null;
                }
            }

            return verbose;
        }

        /// <summary>
        /// Whether <paramref name="next"/> was grouped into <paramref name="header"/>'s set by
        /// the worksheet loader, so one header can answer for the whole answer grid line.
        ///
        /// Only the worksheet's own SetId counts.
        /// </summary>
        public static bool IsMemberOf(DataAtt header, DataAtt next)
            => next.C != DataAtt.DataTypes.SetHeader
               && next.C != DataAtt.DataTypes.SectionHeader
               && header.SetId is > 0
               && next.SetId == header.SetId;

        /// <summary>
        /// Whether a set header opens exactly one member question, so its caption is carried
        /// beside that question rather than drawn on a full width line of its own.
        ///
        /// A set with nothing under it keeps its caption, because it is then the only label
        /// naming the group.
        /// </summary>
        public static bool IsCompactPlacement(IReadOnlyList<DataAtt> atts, int index,
            string? sectionHeader)
        {
            // A header in last position has no member after it, so it never counts as compact and
            // keeps its own line.
            if (atts == null || index < 0 || index + 1 >= atts.Count)
            {
                return false;
            }

            var header = atts[index];
            // A header whose caption repeats the section is never drawn, so there is no caption to
            // carry beside a question.
            if (!IsSetHeader(header) || CaptionRepeatsSection(header, sectionHeader))
            {
                return false;
            }

            var next = atts[index + 1];
            // A full width block cannot carry a caption beside it, so its header keeps a line of
            // its own.
            if (!IsMemberOf(header, next) || DataRowRules.IsFullWidthBlock(next.C))
            {
                return false;
            }

            // Compact only when the single member is also the last member: a second member
            // straight after makes it a regular group.
            return index + 2 >= atts.Count || !IsMemberOf(header, atts[index + 2]);
        }
        /// <summary>
        /// Whether a question row should be drawn with no name of its own, because the word it
        /// carries is already on the screen above it: the last member of a set that wears the
        /// set's caption, and the section's only question that wears the section's title.
        /// </summary>
        public static bool HidesName(IReadOnlyList<DataAtt> atts, int index, string? sectionHeader)
        {
            if (atts == null || index < 0 || index >= atts.Count)
            {
                return false;
            }

            var da = atts[index];
            // Headers and full width blocks always keep their own name.
            if (da == null || IsSetHeader(da) || da.C == DataAtt.DataTypes.SectionHeader || DataRowRules.IsFullWidthBlock(da.C))
            {
                return false;
            }

            // Matching goes by the question's own caption text; a question with no letters or
            // digits in it is never hidden.
            var root = Fold(da.D ?? string.Empty);
            if (root.Length == 0)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(sectionHeader) && root == Fold(sectionHeader!))
            {
                // Counts every non-header question in the list, full width blocks included, so one
                // of those also stops the section title hiding the name.
                var rows = atts.Count(a => a != null && !IsSetHeader(a) && a.C != DataAtt.DataTypes.SectionHeader);
                if (rows == 1)
                {
                    return true;
                }
            }

            if (index == 0)
            {
                return false;
            }

            // Only a header directly above the question is checked, so in practice this is a
            // single member set; in a longer set the last member's header is further back.
            var header = atts[index - 1];
            if (!IsSetHeader(header) || CaptionRepeatsSection(header, sectionHeader) || !IsMemberOf(header, da))
            {
                return false;
            }

            var closesRun = index + 1 >= atts.Count || !IsMemberOf(header, atts[index + 1]);
            if (!closesRun)
            {
                return false;
            }

            // For example a lone "Temperature" question under a set captioned "temperature" draws
            // no name of its own.
            return root == Fold(SetCaption(header));
        }

        /// <summary>
        /// A row the section draws: the question, whether it is its set's comments, whether it
        /// is a compact set caption, the caption carried beside the question, the set header
        /// it sits under, and whether its own name is hidden (see <see cref="HidesName"/>).
        /// </summary>
        public sealed record SectionRow(DataAtt Da,
            bool IsComments = false,
            bool IsCompactCaption = false,
            string? CompactCaption = null,
            DataAtt? Placement = null,
            bool HideName = false)
        {
            // Null where HideName holds, so no host needs to know why.
            public string NameFor(string name) => HideName ? null! : name;
            /// <summary>
            /// Passes the placement's caption and its SetName as separate texts, since either may
            /// be the word already shown above the question.
            /// </summary>
            public string SecondLineFor(string verbose, string sectionHeader)
                => SecondLine(verbose, sectionHeader,
                    Placement == null ? null : SetCaption(Placement), Placement?.SetName)!;
        };

        /// <summary>
        /// Each question in <paramref name="atts"/> with whatever belongs beside it.
        ///
        /// A set header is drawn once, above the member questions it answers, unless its
        /// caption repeats the section's title. A set header with comments adds its comments
        /// row after the last of its member questions.
        /// </summary>
        public static List<SectionRow> SectionRows(IReadOnlyList<DataAtt>? atts, string? sectionHeader)
        {
            var rows = new List<SectionRow>();
            if (atts == null)
            {
                return rows;
            }

            // The set header whose comments are still to be drawn after its members.
            DataAtt? pendingComments = null;
            // The caption from a compact header is given to the next question only and then
            // cleared.
            string? compactCaption = null;
            // The set header the current run of member questions sits under.
            DataAtt? runHeader = null;

            for (var i = 0; i < atts.Count; i++)
            {
                var da = atts[i];

                // Set first so that the rows that follow, and HidesName, know which header the
                // question belongs to.
                if (IsSetHeader(da)) runHeader = da;
                else if (runHeader != null && !IsMemberOf(runHeader, da)) runHeader = null;

                // The comments row is written before the first row outside the set, so it always
                // lands after the set's last member and before any header that follows.
                if (pendingComments != null && !IsMemberOf(pendingComments, da))
                {
                    rows.Add(new SectionRow(pendingComments, IsComments: true));
                    pendingComments = null;
                }

                // A header that repeats the section title still has its comments drawn, even
                // though the header itself is left out.
                if (HasComments(da)) pendingComments = da;

                if (IsSetHeader(da))
                {
                    // A group that wears the section's title has none of its own to repeat.
                    if (!CaptionRepeatsSection(da, sectionHeader))
                    {
                        var compact = IsCompactPlacement(atts, i, sectionHeader);
                        rows.Add(new SectionRow(da, IsCompactCaption: compact));
                        compactCaption = compact ? SetCaption(da) : null;
                    }
                }
                else
                {
                    // Positional arguments follow the record order: not comments, not a compact
                    // caption, then caption, placement and hidden name.
                    rows.Add(new SectionRow(da, false, false, compactCaption, runHeader, HidesName(atts, i, sectionHeader)));
                    compactCaption = null;
                }
            }
            // A set still open at the end of the list gets its comments row added last.
            if (pendingComments != null) rows.Add(new SectionRow(pendingComments, IsComments: true));
            return rows;
        }

        /// <summary>
        /// Whether a question starts a group other than the one before it, so the group title
        /// is drawn only once above adjacent questions of the same group.
        /// </summary>
        public static bool IsNewGroup(string? previousGroupKey, string? groupKey)
            => groupKey != null && !string.Equals(previousGroupKey, groupKey, StringComparison.Ordinal);

        /// <summary>
        /// Title of a group of questions: its key, trimmed.
        /// </summary>
        public static string CaptionFor(string groupKey) => groupKey.Trim();

        /// <summary>
        /// What the picker and the transcript call a setting. Shared, because one meaning
        /// must not be spelled two ways.
        /// </summary>
        public static string SettingLabel(int setting)
            => Normalise(setting) == Auto ? "Auto" : Normalise(setting).ToString();

        /// <summary>One line for the change ledger, shared so title and body always match.</summary>
        public static string ChangeText(string sectionName, int setting)
        {
            var n = Normalise(setting);
            return n switch
            {
                Auto => $"Template section '{sectionName}': columns set to Auto",
                1 => $"Template section '{sectionName}': one column",
                _ => $"Template section '{sectionName}': up to {n} columns"
            };
        }

        /// <summary>What the card's tooltip says for the setting it shows.</summary>
        public static string PickerTip(int setting, bool hasRowSignoffs)
        {
            if (hasRowSignoffs)
            {
                return "This type has team sign-offs on each row, so its sections always show one column. The setting is kept and applies if sign-offs are turned off.";
            }

            var n = Normalise(setting);
            return n switch
            {
                Auto => "Auto: the screen decides. One column today. Desktop and the portal use fewer columns when the window is narrow; the PDF shows at most two; mobile shows one.",
                1 => "One column on every screen.",
                _ => $"Up to {n} columns. Desktop and the portal use fewer when the window is narrow; the PDF shows at most two; mobile shows one.",
            };
        }
    }
}
