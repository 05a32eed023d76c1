using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Spreadsheet
{
    /// <summary>
    /// Loads the spreadsheet's per-activity-type form definitions.
    /// Thin orchestration over <see cref="SpreadsheetPlacementRules.BuildForm"/>: fetch the configuration
    /// rows scoped to the requested ids (batched relationship queries, never the whole project) and shape each as
    /// a form.
    /// </summary>
    internal static class SheetTypeForms
    {
        private const int ChunkSize = 500;

        /// <summary>
        /// Returns one form per activity type that has a template, sorted by name ignoring case;
        /// empty or missing input gives an empty list.
        /// </summary>
        public static async Task<List<SheetTypeForm>> LoadAsync(IEnumerable<int>? rulesetIds, IReadOnlyList<DataAtt>? available)
        {
            var forms = new List<SheetTypeForm>();
            // Ids of zero or below are dropped and duplicates removed before any query.
            var rsIds = (rulesetIds ?? Enumerable.Empty<int>()).Where(id => id > 0).Distinct().ToList();
            if (rsIds.Count == 0 || available == null || available.Count == 0) return forms;

            // Activity type -> configuration template.
            var templateOf = new Dictionary<int, int>();
            // TryAdd keeps the first template found when an activity type has more than one.
            foreach (var rel in await ChildRelsAsync(RelTypes.ActivityRuleset_ActivityTemplate, rsIds)) templateOf.TryAdd(rel.idP, rel.idC);
            if (templateOf.Count == 0) return forms;

            // Rows of all those templates, in further batched queries.
            var rowRels = await ChildRelsAsync(RelTypes.ActivityTemplate_Attribute, templateOf.Values.Distinct().ToList());

            // Resolve only what the available attributes don't already carry.
            var columnable = new Dictionary<int, DataAtt>();
            foreach (var da in available) if (da != null) columnable.TryAdd(da.id, da);

            // Only row attributes not already among the available ones are fetched; the activity
            // type ids are fetched too, for their names.
            var otherIds = rowRels.Select(r => r.idC).Where(id => !columnable.ContainsKey(id)).Distinct().ToList();
            var objs = new Dictionary<int, Obj>();
            foreach (var chunk in Chunks(otherIds.Concat(rsIds).Distinct().ToList()))
                foreach (var o in await Tools.AE.GetObjsAsync(chunk)) if (o != null) objs[o.id] = o;

            // Row attribute per configured row (labelled + typed).
            var rowById = new Dictionary<int, DataAtt>(columnable);
            foreach (var id in otherIds)
                if (objs.TryGetValue(id, out var o)) rowById[id] = o as DataAtt ?? new DataAtt { id = o.id, B = o.B, C = (DataAtt.DataTypes)o.C, D = o.D ?? "", E = DataAtt.Category.ActivityTemplate };

            // Fill in the categories of the attributes the forms use.
            await AttributeSets.FillAsync(GeneralContext.projAE!.id, rowById.Values.ToList());

            foreach (var rsId in rsIds)
            {
                if (!templateOf.TryGetValue(rsId, out var templateId)) continue;
                // Rows keep their configured sequence, with id as the tie break; rows whose
                // attribute could not be resolved are dropped.
                var attrs = rowRels.Where(r => r.idP == templateId).OrderBy(r => r.Seq).ThenBy(r => r.id)
                    .Select(r => rowById.TryGetValue(r.idC, out var da) ? da : null).Where(da => da != null).Cast<DataAtt>().ToList();
                // A fetched activity type with no name gets an empty name; only a missing object
                // falls back to the id label.
                var edName = objs.TryGetValue(rsId, out var rs) ? (rs.D ?? "") : $"Activity type {rsId}";
                var form = SpreadsheetPlacementRules.BuildForm(rsId, edName, attrs, columnable);
                if (form != null) forms.Add(form);
            }
            return forms.OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        private static async Task<List<Rel>> ChildRelsAsync(RelTypes relType, List<int> parentIds)
        {
            var all = new List<Rel>();
            // A null result from a batch counts as no matches.
            foreach (var chunk in Chunks(parentIds)) all.AddRange(await Tools.AE.GetRelChildMatchesAsync((int)relType, chunk) ?? new List<Rel>());
            return all;
        }

        private static IEnumerable<List<int>> Chunks(List<int> ids)
        {
            // For example, 1200 ids give batches of 500, 500 and 200.
            for (int i = 0; i < ids.Count; i += ChunkSize) yield return ids.Skip(i).Take(ChunkSize).ToList();
        }
    }
}
