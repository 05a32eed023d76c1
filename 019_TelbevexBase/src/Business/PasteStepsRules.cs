namespace Telbevex.Base.Business;

/// <summary>
/// Paste Check Steps: a pasted list either fills an existing Check Set, or
/// becomes steps of a new Check Set offered under every Check step. Name
/// wins; kind, else the answer box.
/// </summary>
public static class PasteStepsRules
{
    public const string ResultName = "Result";
    public const string Category = "Check step";
    public const string NeedsChoices = "A pick list needs at least 2 choices, separated by ;";
    public const string EmptyLine = "Empty line.";
    public const string AlreadyOnType = "Already a step on this type.";
    public static readonly string TooLong = $"Longer than {250} characters.";

    /// <summary>A Check Set: what Check Step means, so what is the same answer.</summary>
    public sealed record StepSet(int SetId, string Name, Telbevex.Base.Objects.DataAtt.DataTypes Kind, string Choices, int OnType = 0);

    /// <summary>A set with one member is a Check Set when its name starts with Check: or that member is named Result.</summary>
    public static bool IsCheckSet(string setName, int memberCount, string onlyMemberName)
        => memberCount == 1 && ((setName ?? "").StartsWith("Check:", StringComparison.OrdinalIgnoreCase)
            || string.Equals((onlyMemberName ?? "").Trim(), ResultName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Existing sets, those used most on the type first, then a new set for
    /// every offered kind no existing set has.
    /// </summary>
    public static IReadOnlyList<Answer> AnswerChoices(IEnumerable<StepSet> sets)
    {
        // Sets used most on the type come first, then by name ignoring case. SetId breaks any tie
        // that is left, so the order is stable.
        List<Answer> answers = (sets ?? Enumerable.Empty<StepSet>())
            .OrderByDescending(s => s.OnType).ThenBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ThenBy(s => s.SetId)
            .Select(s => new Answer(s.SetId, s.Name, s.Kind, s.Choices)).ToList();
        // A new set is offered for each of these kinds only when no existing set has that kind.
        // Answers with SetId 0 are new sets, so they never count here.
        foreach (Telbevex.Base.Objects.DataAtt.DataTypes kind in NewSetKinds)
            if (!answers.Any(a => a.SetId > 0 && a.Kind == kind))
                answers.Add(new Answer(0, NewSetName(kind, ""), kind, ""));
        return answers;
    }

    /// <summary>The kinds a new Check Set is offered in.</summary>
    public static readonly IReadOnlyList<Telbevex.Base.Objects.DataAtt.DataTypes> NewSetKinds = new[]
    {
        Telbevex.Base.Objects.DataAtt.DataTypes.Boolean, Telbevex.Base.Objects.DataAtt.DataTypes.String,
        Telbevex.Base.Objects.DataAtt.DataTypes.Numeric, Telbevex.Base.Objects.DataAtt.DataTypes.Date,
    };

    /// <summary>
    /// The name a new Check Set is created with. A pick list's name carries
    /// its choices, so Yes / No is not the same check as Pass / Redo / Fail.
    /// </summary>
    public static string NewSetName(Telbevex.Base.Objects.DataAtt.DataTypes kind, string choices)
    {
        if (kind != Telbevex.Base.Objects.DataAtt.DataTypes.PickList)
            return $"Check: {AttributeKindRules.Name(kind)}";
        string list = string.Join(" / ", SplitChoices(choices));
        // Only the name is cut to 120 characters. The set's choices are still stored in full.
        return $"Check: {(list.Length > 120 ? list[..120] : list)}";
    }

    /// <summary>The choices, trimmed, no blanks.</summary>
    private static List<string> SplitChoices(string choices)
        => PickListFormat.SplitChoices(choices).Select(c => c.Trim()).Where(c => c.Length > 0).ToList();

    /// <summary>
    /// What a set already there means: the same kind, and for a pick list
    /// the same choices in the same order -- B, A and A, B are not the same
    /// check.
    /// </summary>
    public static bool Fits(StepSet set, Telbevex.Base.Objects.DataAtt.DataTypes kind, string choices)
        => set.Kind == kind && (kind != Telbevex.Base.Objects.DataAtt.DataTypes.PickList
            || SplitChoices(set.Choices).SequenceEqual(SplitChoices(choices), StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// The pasted text becomes Check steps. Every step keeps the Line it was
    /// pasted from, so "problem at line" means the line on the page.
    /// </summary>
    public static Plan Map(string text, Answer answer,
        IEnumerable<StepSet> sets, IEnumerable<string> existingSteps, IEnumerable<string> setNames)
    {
        List<StepSet> existing = (sets ?? Enumerable.Empty<StepSet>()).ToList();
        HashSet<string> taken = new((existingSteps ?? Enumerable.Empty<string>()).Select(Key), StringComparer.OrdinalIgnoreCase);
        HashSet<string> setNameTaken = new(setNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        List<NewSet> newSets = new();
        List<Step> rows = new();
        Dictionary<string, int> firstSeen = new(StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<AttributePasteParser.Row> parsed = AttributePasteParser.Parse(text);
        // Starting one below the first parsed line means no blank rows are made before the first
        // step the parser returns. Gaps between later lines are filled in below.
        int previous = parsed.Count > 0 ? parsed[0].Line - 1 : 0;
        foreach (AttributePasteParser.Row found in parsed)
        {

            // Every line the parser skipped becomes an Empty line row, so Rows keeps one entry per
            // line on the page. If lines 3 and 6 parse, lines 4 and 5 are added as Empty line
            // rows.
            for (int line = previous + 1; line < found.Line; line++)   // blanks count too
                rows.Add(new Step(line, "", 0, "", Telbevex.Base.Objects.DataAtt.DataTypes.String, "", EmptyLine));
            previous = found.Line;

            string label = found.Name;
            if (label.Length == 0)
            {
                rows.Add(new Step(found.Line, "", 0, "", Telbevex.Base.Objects.DataAtt.DataTypes.String, "", EmptyLine));
                continue;
            }
            if (label.Length > 250)
            {
                rows.Add(new Step(found.Line, label, 0, "", Telbevex.Base.Objects.DataAtt.DataTypes.String, "", TooLong));
                continue;
            }
            bool named = found.KindText.Length > 0;
            Telbevex.Base.Objects.DataAtt.DataTypes kind;
            string choices;
            if (named)
            {
                if (!AttributePasteParser.TryKind(found.KindText, out kind))
                {
                    rows.Add(new Step(found.Line, label, 0, "", Telbevex.Base.Objects.DataAtt.DataTypes.String, "", BadKind(found.KindText)));
                    continue;
                }
                // Pasted choices are kept only for a pick list. For any other named kind they are
                // dropped.
                choices = kind == Telbevex.Base.Objects.DataAtt.DataTypes.PickList ? found.PickList : "";
                if (kind == Telbevex.Base.Objects.DataAtt.DataTypes.PickList && SplitChoices(choices).Count < 2)
                {
                    rows.Add(new Step(found.Line, label, 0, "", kind, choices, NeedsChoices));
                    continue;
                }
            }
            else
            {
                // A line with no kind takes both its kind and its choices from the answer box.
                kind = answer.Kind;
                choices = answer.Choices ?? "";
            }
            // Names are compared trimmed and ignoring case, so "Torque " matches an existing step
            // called "torque".
            if (taken.Contains(Key(label)))
            {
                rows.Add(new Step(found.Line, label, 0, "", kind, choices, AlreadyOnType));
                continue;
            }
            // Only the first use of a name gets a set. Later lines repeating it point back to that
            // first line. A line rejected earlier for its kind or choices never gets into
            // firstSeen, so a repeat of it is judged on its own.
            if (firstSeen.TryGetValue(Key(label), out int firstLine))
            {
                rows.Add(new Step(found.Line, label, 0, "", kind, choices, Repeats(firstLine)));
                continue;
            }
            firstSeen[Key(label)] = found.Line;

            // naming a kind takes the set of that kind -- the same set where
            // the choices agree, else one of its own. Only plain names take
            // the answer box.
            StepSet reuse = null;
            // Only a line with no kind takes the answer box's set. The answer's set is used even
            // if it is not in sets, rebuilt from the answer itself.
            if (!named && answer.SetId > 0)
                reuse = existing.FirstOrDefault(s => s.SetId == answer.SetId)
                    ?? new StepSet(answer.SetId, answer.Name, answer.Kind, answer.Choices);
            // If no set comes from the answer box, the set that fits and is used most on the type
            // is taken. On a tie the lowest SetId wins, so the same paste always maps the same
            // way.
            reuse ??= existing.Where(s => Fits(s, kind, choices))
                .OrderByDescending(s => s.OnType).ThenBy(s => s.SetId).FirstOrDefault();
            if (reuse != null) rows.Add(new Step(found.Line, label, reuse.SetId, reuse.Name, reuse.Kind, reuse.Choices, null));
            else
            {
                // A new set made earlier in this paste is reused when it fits, so ten Boolean
                // lines make one new set, not ten.
                NewSet made = newSets.FirstOrDefault(n => Fits(new StepSet(n.TempId, n.Name, n.Kind, n.Choices), kind, choices));
                if (made == null)
                {
                    // The name is checked against the names already taken, and then added to them.
                    // Two new pick-list sets whose names are cut to the same first 120 characters
                    // still get different names.
                    string name = UniqueName(NewSetName(kind, choices), setNameTaken);
                    setNameTaken.Add(name);
                    // Temporary ids are negative and count down (-1, -2, ...), so they never clash
                    // with saved ids above 0. Step.IsNewSet depends on this.
                    newSets.Add(made = new NewSet(-(newSets.Count + 1), name, kind,
                        kind == Telbevex.Base.Objects.DataAtt.DataTypes.PickList ? string.Join(";", SplitChoices(choices)) : ""));
                }
                rows.Add(new Step(found.Line, label, made.TempId, made.Name, made.Kind, made.Choices, null));
            }
        }
        return new Plan(rows, newSets);
    }

    /// <summary>
    /// Only surrounding spaces are removed here. Case is handled by the comparer of each set that
    /// uses this key.
    /// </summary>
    private static string Key(string s) => (s ?? "").Trim();
    /// <summary>
    /// A name already taken gets the first free number after it.
    /// </summary>
    private static string UniqueName(string name, HashSet<string> taken)
    {
        if (!taken.Contains(name)) return name;
        // The search starts at 2, so a taken "Check: Date" becomes "Check: Date 2", then "Check:
        // Date 3", and so on.
        for (int copy = 2; ; copy++)
            if (!taken.Contains($"{name} {copy}")) return $"{name} {copy}";
    }

    public static string Repeats(int line) => $"Repeats line {line}.";

    public static string BadKind(string kindText)
        => $"Kind \"{kindText}\" is not one of: {string.Join(", ", AttributeKindRules.Offered.Select(AttributeKindRules.Name))}.";

    public static string Summary(Plan plan)
    {
        // With no rows at all, the summary asks for input instead of reporting zero steps.
        if (plan.Rows.Count == 0) return "Paste or type the steps, one per line.";
        string about = $"{AttributeSetText.Plural(plan.Good, "step", "steps")} to add.";
        return plan.Bad == 0
            ? $"{about} Nothing is saved until you choose Finish and Save."
            : $"{about} {AttributeSetText.Plural(plan.Bad, "line has", "lines have")} a problem and will be left out.";
    }

    public static string OkText(int good) => good == 1 ? "Add 1 step" : $"Add {good:N0} steps";

    /// <summary>A choice in the answer box: an existing Check Set, or SetId 0 for a new one.</summary>
    public sealed record Answer(int SetId, string Name, Telbevex.Base.Objects.DataAtt.DataTypes Kind, string Choices)
    {
        public string Label => SetId > 0 ? Name : $"{AttributeKindRules.Name(Kind)} (new set)";
        public override string ToString() => Label;   // the combo's text box
    }
    public sealed record NewSet(int TempId, string Name, Telbevex.Base.Objects.DataAtt.DataTypes Kind, string Choices);

    /// <summary>
    /// One pasted line, with the Check Set it goes to, or its problem.
    /// </summary>
    public sealed record Step(int Line, string Label, int SetId, string SetName, Telbevex.Base.Objects.DataAtt.DataTypes Kind, string Choices, string Problem)
    {
        public bool IsValid => Problem == null;
        public bool IsNewSet => SetId < 0;
        /// <summary>What the Check Set combo shows on this row.</summary>
        public string AnswerText => IsValid ? (IsNewSet ? $"{SetName} (new set)" : SetName) : "";
    }
    /// <summary>
    /// What the paste will do, computed once so the dialog's count and the
    /// save agree.
    /// </summary>
    public sealed record Plan(IReadOnlyList<Step> Rows, IReadOnlyList<NewSet> NewSets)
    {
        /// <summary>
        /// Good is computed from the rows each time it is read, so it always matches what Map
        /// produced.
        /// </summary>
        public int Good => Rows.Count(r => r.IsValid);
        public int Bad => Rows.Count - Good;
    }
}
