using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// This is a PURE FUNCTION: text in -> parsed rows out. No database, no UI.
    /// It turns a list pasted from Excel into Rows, each checked and given an error when a cell is wrong.
    /// </summary>
    public static class AttributePasteParser
    {

        /// <summary>The column order.</summary>
        public static readonly IReadOnlyList<string> Columns = ["Name", "Description", "Required", "Kind", "Pick list choices", "Category", "DAD attribute id"];

        /// <summary>The help text shown before pasting.</summary>
        public const string ColumnsHelp =
            "Copy rows from Excel with these columns, in this order. Only Name is needed.\n" +
            "1 Name: the label users see\n" +
            "2 Description: shown under the name\n" +
            "3 Required: 1, yes or true\n" +
            "4 Kind: Text, Number, Yes / no, Pick list, Date, Web link, Barcode or Map location (or the code: 1, 3, 4, 7, 2, 5, 9, 10)\n" +
            "5 Pick list choices: separated by ;\n" +
            "6 Category\n" +
            "7 DAD attribute id: the DAD attribute the value comes from\n" +
            "A first row headed Name is skipped. Export to Excel on the Attribute List writes these columns.";

        /// <summary>
        /// One parsed line of the paste.
        /// </summary>
        public sealed record Row(
            int    Line,
            string Name,
            string Description,
            bool   Required,
            DataTypes Kind,
            string PickList,
            string Category,
            int    DadAttributeId,
            string? Error)
        {
            /// <summary>What was typed in the Kind column, or "" for nothing. After the silent conversion, 
            /// Kind alone could not tell "sent the wrong word" from "left it blank".</summary>
            public string KindText { get; init; } = "";


            /// <summary>The display name of Kind.</summary>
            public string KindName => AttributeKindRules.Name(Kind);

            /// <summary>A row with Error set is not valid.</summary>
            public bool IsValid => Error is null;
        }


        public static List<Row> Parse(string? text)
        {
            List<Row> rows = [];
            if (string.IsNullOrEmpty(text)) return rows;
            // Converting "\r\n" first and then a lone '\r' to '\n' means each line ending counts
            // once. Line numbers then match the pasted text whether it came with Windows, Unix or
            // old Mac line endings.
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int n = 0;
            foreach (string raw in lines)
            {
                // n is incremented before blank lines are skipped, so Row.Line stays the 1-based
                // line number in the paste, blank lines included.
                n++;
                if (string.IsNullOrWhiteSpace(raw)) continue;
                string[] c = raw.Split('\t').Select(x => x.Trim()).ToArray();
                // Only the first non-blank line is checked for a header row, and only while no row
                // has been added yet. A later line whose first cell is "Name" is parsed as data
                // and gets no special treatment.
                if (rows.Count == 0 && n == FirstNonBlank(lines) && string.Equals(Col(c, 0), "Name", StringComparison.OrdinalIgnoreCase)) continue;
                rows.Add(ParseRow(n, c));
            }
            return rows;
        }


        /// <summary>
        /// Returns a 1-based line number so it can be compared with n. It returns 0 when every line
        /// is blank, and that value never equals n.
        /// </summary>
        static int FirstNonBlank(string[] lines)
        {
            for (int i = 0; i < lines.Length; i++)
                if (!string.IsNullOrWhiteSpace(lines[i])) return i + 1;
            return 0;
        }

        static string Col(string[] cols, int i) => i < cols.Length ? cols[i] : "";

        static Row ParseRow(int line, string[] cols)
        {
            List<string> errors = [];
            string name = Col(cols, 0);
            if (name.Length == 0) errors.Add("No name");
            else if (name.Length > 250) errors.Add($"Name is longer than {250} characters");

            bool required = ParseYes(Col(cols, 2), out bool requiredOk);
            if (!requiredOk) errors.Add($"Required \"{Col(cols, 2)}\" is not 1, yes or true");

            DataTypes kind = DataTypes.String;
            string kindText = Col(cols, 3);
            // A blank Kind is not an error and falls back to String. KindText keeps the blank, so
            // it can still be told apart from a word that matched nothing.
            if (kindText.Length > 0 && !TryKind(kindText, out kind))
            {
                errors.Add("Kind \"" + kindText + "\" is not one of: " + string.Join(", ", AttributeKindRules.Offered.Select(AttributeKindRules.Name)));
                kind = DataTypes.String;
            }

            string pick = Col(cols, 4);
            // Blank choices are not counted. For example, "a;;" gives only one real choice and is
            // rejected.
            if (kind == DataTypes.PickList && PickListFormat.SplitChoices(pick).Count(c => c.Trim().Length > 0) < 2)
                errors.Add("A pick list needs at least 2 choices, separated by ;");

            int dadAttributeId = 0;
            string dad = Col(cols, 6);
            // Zero, negative numbers and text are all rejected. The id is then reset to 0, which
            // is the same value as an empty cell.
            if (dad.Length > 0 && (!int.TryParse(dad, out dadAttributeId) || dadAttributeId <= 0)) { errors.Add("DAD attribute id \"" + dad + "\" is not a number"); dadAttributeId = 0; }

            // This check runs after Kind has been resolved. A bad Kind becomes String first, so
            // that row is checked as String.
            if (required && !RequiredFieldRules.CanBeRequired(kind)) errors.Add("A " + AttributeKindRules.Name(kind) + " field cannot be required");

            // The messages are joined with ". " and end with a period. For example, "No name. A
            // pick list needs at least 2 choices, separated by ;."
            return new Row(line, name, Col(cols, 1), required, kind, pick, Col(cols, 5), dadAttributeId, errors.Count == 0 ? null : string.Join(". ", errors) + ".") { KindText = kindText };
        }

        static bool ParseYes(string s, out bool ok)
        {
            ok = true;
            // The assignment inside the switch arm sets ok to false and also yields false as the
            // result. An unrecognised word is therefore reported as an error and also read as not
            // required. An empty cell counts as a valid "no".
            return s.Trim().ToLowerInvariant() switch { "no" or "false" or "0" or "n" or "" => false, "yes" or "true" or "1" or "y" => true, _ => (ok = false) };
        }


        /// <summary>Matches the kind's display name, its enum name or its code, ignoring case and anything but letters and digits.
        /// Boolean, bool, yes/no and tick give Boolean.</summary>
        public static bool TryKind(string? s, out DataTypes kind)
        {
            kind = DataTypes.String;
            // Everything except letters and digits is removed. For example, "Yes / no" becomes
            // "yesno" and "Web-link" becomes "weblink".
            string key = new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
            if (key.Length == 0) return false;
            foreach (DataTypes offered in AttributeKindRules.Offered)
            {
                string name = new string(AttributeKindRules.Name(offered).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
                if (key == name || key == offered.ToString().ToLowerInvariant() || key == ((int)offered).ToString())
                { kind = offered; return true; }
            }
            if (key == "boolean" || key == "bool" || key == "yesno" || key == "tick") { kind = DataTypes.Boolean; return true; }
            return false;
        }
    }
}
