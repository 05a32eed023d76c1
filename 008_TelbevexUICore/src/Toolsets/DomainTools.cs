namespace Telbevex.UI.Core.Toolsets
{
    using System;
    using System.Linq;
    using Telbevex.Base.CompositeObjects;
    using Telbevex.Base.CompositeObjects.Tuples;
    using Telbevex.Base.Objects;
    using Telbevex.Base.Rel;
    using Telbevex.L4.Toolbox.AE.Tools.Primitives;
    using Telbevex.L4.Toolbox.Core;
    using Telbevex.L4.Toolbox.Shims;

    /// <summary>
    /// Domain tools that forward to the tool dispatcher, using the database target captured
    /// at construction, so every call resolves against that target.
    /// </summary>
    public class DomainTools
    {
        private readonly ToolDbTarget _t;
        private readonly Func<ToolDispatcher> _dispatcher;

        protected DomainTools(Func<ToolDispatcher> dispatcher, ToolDbTarget target)
        {
            // Neither argument is checked for null. _t goes into every tool input, so one instance
            // always reads and writes the same database target.
            this._dispatcher = dispatcher;
            this._t = target;
        }

        /// <summary>
        /// The factory is invoked on every access, so each call asks for the dispatcher afresh
        /// rather than holding one instance for the object's lifetime.
        /// </summary>
        private protected ToolDispatcher D => this._dispatcher();

        /// <summary>Reads an Obj by id, resolved against this tools instance's target database.</summary>
        public virtual async System.Threading.Tasks.Task<Obj> GetObjAsync(int id)
        {
            var result = await this.D.Execute<GetObjInput, Obj>(
                new GetObjTool(), new GetObjInput(id, this._t));
            // Value is returned without checking Success, so a failed or missing read may yield
            // null.
            return result.Value;
        }

        /// <summary>Reads many Objs by id in one call (empty list if none).</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Obj>> GetObjsAsync(
            System.Collections.Generic.IReadOnlyList<int> ids)
        {
            var result = await this.D.Execute<BatchObjInput, System.Collections.Generic.List<Obj>>(
                new BatchObjTool(), new BatchObjInput(ids, this._t));
            // A null value becomes an empty list, so callers never get null back, even when the
            // call failed.
            return result.Value ?? new System.Collections.Generic.List<Obj>();
        }

        /// <summary>Fetches standard system attributes for an object (no user attributes).</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<DataAtt>> GetSystemDataRecsAsync(int objId, int objTypeId)
        {
            var result = await this.D.Execute<GetObjSystemAttsInput, System.Collections.Generic.List<DataAtt>>(
                new GetObjSystemAttsTool(), new GetObjSystemAttsInput(objId, objTypeId, this._t));
            return result.Value ?? new System.Collections.Generic.List<DataAtt>();
        }

        /// <summary>Fetches and populates system attributes on an Obj.</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<DataAtt>> GetSystemDataRecsAsync(Obj o)
        {
            // A null object or a non-positive id never reaches the dispatcher and yields an empty
            // list. An object that has not been saved yet therefore gets no attribute read.
            if (o is null || o.id <= 0)
                return new System.Collections.Generic.List<DataAtt>();

            var atts = await this.GetSystemDataRecsAsync(o.id, (int)o.A);
            // The list returned is whatever PopulateSystemAtts returns after it has populated o,
            // not necessarily the raw list from the read.
            return ApiShim.PopulateSystemAtts(o, atts);
        }

        /// <summary>
        /// Only id and a are passed on. b, c, d and e are accepted but never used, and a is taken
        /// as the object type id.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<DataAtt>> GetSystemDataRecsAsync(int id, int a, int b, int c, string d, int e)
            => this.GetSystemDataRecsAsync(id, a);

        /// <summary>
        /// Many-object counterpart of <see cref="GetSystemDataRecsAsync(int, int)"/> — system
        /// attributes for every supplied object id, keyed by that id.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataAtt>>> GetSystemDataRecsManyAsync(
            System.Collections.Generic.IReadOnlyList<int> objIds, int objTypeId)
        {
            var result = await this.D.Execute<GetObjSystemAttsManyInput, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataAtt>>>(
                new GetObjSystemAttsManyTool(), new GetObjSystemAttsManyInput(objIds, objTypeId, this._t));
            return result.Value ?? new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataAtt>>();
        }

        /// <summary>
        /// Populates system attributes on many Objs with one call per object type, in place of a
        /// per-object <see cref="GetSystemDataRecsAsync(Obj)"/> loop.
        /// </summary>
        public async System.Threading.Tasks.Task GetSystemDataRecsManyAsync(System.Collections.Generic.IReadOnlyList<Obj> objs)
        {
            if (objs is null || objs.Count == 0)
                return;

            // Objects that are null or have a non-positive id are skipped, so they keep whatever
            // system attributes they had. Grouping on (int)o.A gives one batch call per distinct
            // object type, because the batch read takes a single objTypeId. For example, five
            // objects of types 3, 3, 7, 3 and 7 make two calls, one with three ids and one with
            // two.
            foreach (var group in objs.Where(o => o is not null && o.id > 0).GroupBy(o => (int)o.A))
            {
                var attsById = await this.GetSystemDataRecsManyAsync(
                    group.Select(o => o.id).ToList(), group.Key);

                foreach (var o in group)
                {
                    // An id the batch result does not include still gets populated, with an empty
                    // list, so every object that passed the filter goes through PopulateSystemAtts
                    // exactly once.
                    if (!attsById.TryGetValue(o.id, out var atts))
                        atts = new System.Collections.Generic.List<DataAtt>();
                    ApiShim.PopulateSystemAtts(o, atts);
                }
            }
        }

        /// <summary>Fetches all data attributes by type and category.</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<DataAtt>> GetObjDataAttsAsync(int objId, int rtA, int category)
        {
            // The error is dropped, so a failed read and an object with no attributes both come
            // back as an empty list.
            var (atts, _) = await this.TryGetObjDataAttsAsync(objId, rtA, category);
            return atts ?? new System.Collections.Generic.List<DataAtt>();
        }

        /// <summary>
        /// Fetches data attributes by type and category. Returns <c>(atts, error)</c>: on failure
        /// the list is null and the error carries the reason.
        /// </summary>
        public async System.Threading.Tasks.Task<(System.Collections.Generic.List<DataAtt> Atts, string Error)> TryGetObjDataAttsAsync(int objId, int rtA, int category)
        {
            var result = await this.D.Execute<GetObjDataAttsInput, System.Collections.Generic.List<DataAtt>>(
                new GetObjDataAttsTool(), new GetObjDataAttsInput(objId, rtA, category, this._t));
            // The error text falls back in order: the user message, then the call info, then a
            // fixed message. On failure the error is never null and the list is always null.
            if (!result.Success)
                return (null, result.UserMessage ?? result.Callinfo?.ToString() ?? "The attribute read failed.");
            // When the call succeeds, a null value becomes an empty list, so the list is non-null
            // exactly when the error is null.
            return (result.Value ?? new System.Collections.Generic.List<DataAtt>(), null);
        }

        /// <summary>Creates an Obj and fetches its system attributes.</summary>
        public async System.Threading.Tasks.Task<Obj> CreateObjAndGetSystemAttsAsync(int a, int b, int c, string d, int e)
        {
            var result = await this.D.Execute<CreateObjWithAttsInput, Obj>(
                new CreateObjWithAttsTool(), new CreateObjWithAttsInput(a, b, c, d, e, this._t));
            var o = result.Value;
            // When creation yields no object, null is returned without a populate step. Otherwise
            // the system attributes that came back with the object are applied, or an empty list
            // when there were none.
            if (o is not null)
                ApiShim.PopulateSystemAtts(o, o.SystemAtts ?? new System.Collections.Generic.List<DataAtt>());
            return o;
        }

        public async System.Threading.Tasks.Task<bool> UpdateObjXAsync(string letter, int id, object new_value)
        {
            // Returns whether the update succeeded. Every method here that awaits Execute without
            // reading its result does not report a failed update to the caller.
            return (await this.D.Execute<UpdateObjFieldInput, bool>(
                new UpdateObjFieldTool(),
                new UpdateObjFieldInput(id, new[] { new FieldUpdate(letter, new_value) }, this._t))).Success;
        }

        public async System.Threading.Tasks.Task<bool> UpdateObjDAsync(int obj_id, string oldValue, string newValue)
        {
            // Non-positive ids are ignored and count as done, as in the tool. oldValue is never
            // used, so the write is unconditional, unlike UpdateObjXFromValueToValueAsync.
            if (obj_id <= 0)
                return true;
            return await this.UpdateObjXAsync("d", obj_id, newValue);
        }

        public async System.Threading.Tasks.Task<bool> UpdateObjXFromValueToValueAsync(string letter, int obj_id, int origValue, int newValue)
        {
            // The result's Value is returned without checking Success, so a failed call returns
            // the default bool, false.
            var result = await this.D.Execute<UpdateObjFieldConditionalInput, bool>(
                new UpdateObjFieldConditionalTool(),
                new UpdateObjFieldConditionalInput(obj_id, letter, origValue, newValue, this._t));
            return result.Value;
        }

        public async System.Threading.Tasks.Task DeleteObjAsync(int id)
        {
            await this.D.Execute<DeleteObjInput, bool>(
                new DeleteObjTool(),
                new DeleteObjInput(id, this._t));
        }

        /// <summary>
        /// Re-parents one or more objects under <paramref name="newParentId"/>;
        /// <paramref name="childIds"/> keep their ids.
        /// </summary>
        public async System.Threading.Tasks.Task ReparentObjAsync(
            int newParentId,
            System.Collections.Generic.IReadOnlyList<int> childIds,
            int sourceRtA,
            int newRtA)
        {
            await this.D.Execute<ReparentObjInput, bool>(
                new ReparentObjTool(),
                new ReparentObjInput(newParentId, childIds, sourceRtA, newRtA, this._t));
        }

        /// <summary>Updates a string data record by row id.</summary>
        public async System.Threading.Tasks.Task<bool> UpdateStringByRowIdAsync(int rec_id, string newValue)
        {
            return (await this.D.Execute<SetDataByRowIdInput, bool>(
                new SetDataByRowIdTool(),
                new SetDataByRowIdInput(rec_id, DataAtt.DataTypes.String, newValue ?? string.Empty, this._t))).Success;
        }

        /// <summary>Updates a boolean data record by row id.</summary>
        public async System.Threading.Tasks.Task UpdateBoolByRowIdAsync(int rec_id, bool newValue)
        {
            await this.D.Execute<SetDataByRowIdInput, bool>(
                new SetDataByRowIdTool(),
                new SetDataByRowIdInput(rec_id, DataAtt.DataTypes.Boolean, newValue, this._t));
        }

        /// <summary>Updates a DateTime data record by row id.</summary>
        public async System.Threading.Tasks.Task<long?> UpdateDateTicksByRowIdAsync(int rec_id, long? ticks)
        {
            var result = await this.D.Execute<SetDataByRowIdInput, bool>(
                new SetDataByRowIdTool(),
                new SetDataByRowIdInput(rec_id, DataAtt.DataTypes.Date, ticks ?? 0L, this._t));
            // On success the caller gets back the value it passed in, not the value as stored.
            return result.Success ? ticks : (long?)null;
        }

        // =================================================================
        // System-attribute setters, resolving the target row by (objId, attId).
        // =================================================================

        /// <summary>Update the string value of a single system-attribute row.</summary>
        public async System.Threading.Tasks.Task SetSystemAttStringAsync(int objId, int attId, string value)
        {
            await this.D.Execute<SetDataValueInput, bool>(
                new SetDataValueTool(),
                new SetDataValueInput(objId, attId, DataAtt.DataTypes.String, value ?? string.Empty, this._t));
        }

        /// <summary>Update the numeric value of a single system-attribute row.</summary>
        public async System.Threading.Tasks.Task SetSystemAttNumericAsync(int objId, int attId, double value)
        {
            await this.D.Execute<SetDataValueInput, bool>(
                new SetDataValueTool(),
                new SetDataValueInput(objId, attId, DataAtt.DataTypes.Numeric, value, this._t));
        }

        /// <summary>Update the boolean value of a single system-attribute row.</summary>
        public async System.Threading.Tasks.Task SetSystemAttBoolAsync(int objId, int attId, bool value)
        {
            await this.D.Execute<SetDataValueInput, bool>(
                new SetDataValueTool(),
                new SetDataValueInput(objId, attId, DataAtt.DataTypes.Boolean, value, this._t));
        }

        /// <summary>
        /// Generic many-write counterpart to the three single-typed setters above.
        /// Returns the count the batch write reports.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SetSystemAttsManyAsync(System.Collections.Generic.IReadOnlyList<DataValueWrite> writes)
        {
            var result = await this.D.Execute<SetDataValuesManyInput, int>(
                new SetDataValuesManyTool(),
                new SetDataValuesManyInput(writes, this._t));
            // Value is returned without checking Success, so a failed batch reports 0.
            return result.Value;
        }

        /// <summary>Fetch the attribute catalogue, optionally filtered to a single category.</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Tuple4_DataAttIntIntInt>> GetAttributeListAsync(string category = null)
        {
            var result = await this.D.Execute<AttributeListInput, System.Collections.Generic.List<Tuple4_DataAttIntIntInt>>(
                new AttributeListTool(), new AttributeListInput(category, this._t));
            return result.Value ?? new System.Collections.Generic.List<Tuple4_DataAttIntIntInt>();
        }

        /// <summary>Fetch distinct attribute-category values (empty list if none).</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetAttributeCategoryValuesAsync()
        {
            var result = await this.D.Execute<AttributeCategoryValuesInput, System.Collections.Generic.List<string>>(
                new AttributeCategoryValuesTool(), new AttributeCategoryValuesInput(this._t));
            return result.Value ?? new System.Collections.Generic.List<string>();
        }

        /// <summary>Fetch attribute rows matching the supplied <paramref name="d"/> value (empty list if none).</summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<DataAtt>> GetAttributeMatchingDAsync(string d)
        {
            var result = await this.D.Execute<AttributeMatchingDInput, System.Collections.Generic.List<DataAtt>>(
                new AttributeMatchingDTool(), new AttributeMatchingDInput(d, this._t));
            return result.Value ?? new System.Collections.Generic.List<DataAtt>();
        }

        // =================================================================
        // Relation routines.
        // =================================================================

        /// <summary>Creates a rel from the fields of <paramref name="rel"/>.</summary>
        public System.Threading.Tasks.Task<Rel> CreateRelAsync(Rel rel)
            => this.CreateRelAsync(rel.idP, rel.idC, rel.rtA, rel.rtB, rel.rtC, rel.Seq);

        /// <summary>Creates a rel and returns it.</summary>
        public virtual async System.Threading.Tasks.Task<Rel> CreateRelAsync(int idP, int idC, RelTypes rtA, int rtB, int rtC, int seq)
        {
            var result = await this.D.Execute<CreateRelInput, Rel>(
                new CreateRelTool(),
                new CreateRelInput(idP, idC, (int)rtA, rtB, rtC, seq, this._t));
            // Value is returned without checking Success, so a failed create returns whatever the
            // result holds, possibly null.
            return result.Value;
        }

        /// <summary>Creates or updates a rel from the fields of <paramref name="rel"/>.</summary>
        public System.Threading.Tasks.Task<Rel> CreateOrUpdateRelAsync(Rel rel)
            => this.CreateOrUpdateRelAsync(rel.idP, rel.idC, (int)rel.rtA, rel.rtB, rel.rtC, rel.Seq);

        /// <summary>Creates or updates a rel and returns it.</summary>
        public virtual async System.Threading.Tasks.Task<Rel> CreateOrUpdateRelAsync(int idP, int idC, int rtA, int new_rtB, int new_rtC, int new_Seq)
        {
            var result = await this.D.Execute<UpsertRelInput, Rel>(
                new UpsertRelTool(),
                new UpsertRelInput(idP, idC, rtA, new_rtB, new_rtC, new_Seq, this._t));
            // Value is returned without checking Success, as with CreateRelAsync.
            return result.Value;
        }

        // =================================================================
        // Many-write / many-rel commit routines.
        // =================================================================

        /// <summary>
        /// Creates many objects together with their attributes in one call.
        /// Returns the new object ids (empty list if none).
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<int>> CreateManyObjsWithAttsAsync(
            System.Collections.Generic.IReadOnlyList<CreateManyObjItem> items)
        {
            var result = await this.D.Execute<CreateManyObjsWithAttsInput, System.Collections.Generic.List<int>>(
                new CreateManyObjsWithAttsTool(),
                new CreateManyObjsWithAttsInput(items, this._t));
            return result.Value ?? new System.Collections.Generic.List<int>();
        }

        /// <summary>
        /// Creates many rels from an explicit item list in one call.
        /// Returns the affected rel ids (empty list if none).
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<int>> CreateManyRelsAsync(
            System.Collections.Generic.IReadOnlyList<CreateManyRelItem> items)
        {
            var result = await this.D.Execute<CreateManyRelsInput, System.Collections.Generic.List<int>>(
                new CreateManyRelsTool(),
                new CreateManyRelsInput(items, this._t));
            return result.Value ?? new System.Collections.Generic.List<int>();
        }

        /// <summary>Finds the rels matching the fields of <paramref name="rel"/>.</summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Rel>> GetRelMatchesAsync(Rel rel)
            => this.GetRelMatchesAsync((int)rel.rtA, rel.rtB, rel.idP, rel.idC);

        /// <summary>
        /// Finds the rel(s) that link a predecessor to a successor, filtered by
        /// <paramref name="rtA"/> and <paramref name="rtB"/> (empty list if none).
        /// </summary>
        public virtual async System.Threading.Tasks.Task<System.Collections.Generic.List<Rel>> GetRelMatchesAsync(int rtA, int rtB, int idP, int idC)
        {
            var result = await this.D.Execute<MatchRelInput, System.Collections.Generic.List<Rel>>(
                new MatchRelTool(), new MatchRelInput(rtA, rtB, idP, idC, this._t));
            // When the dispatcher gives no value, for example on failure, an empty list comes
            // back, so "no match" and "failed" look the same. The other list and dictionary reads
            // here behave the same way.
            return result.Value ?? new System.Collections.Generic.List<Rel>();
        }

        /// <summary>
        /// Finds the rels of type <paramref name="rtA"/> whose <c>idP</c> is any of
        /// <paramref name="idPs"/> — a whole generation of children in one call.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<System.Collections.Generic.List<Rel>> GetRelChildMatchesAsync(
            int rtA, System.Collections.Generic.IReadOnlyList<int> idPs)
        {
            var result = await this.D.Execute<ChildrenByParentInput, System.Collections.Generic.List<Rel>>(
                new ChildrenByParentTool(), new ChildrenByParentInput(idPs, rtA, this._t));
            return result.Value ?? new System.Collections.Generic.List<Rel>();
        }

        /// <summary>Deletes the rel row with the given id.</summary>
        public async System.Threading.Tasks.Task DeleteRelAsync(int user_id, int id)
        {
            // user_id is kept on the public surface but not sent.
            await this.D.Execute<DeleteRelInput, bool>(
                new DeleteRelTool(),
                new DeleteRelInput(id, this._t));
        }

        /// <summary>
        /// Deletes every relationship record matching rtA/rtB/rtC/idP/idC.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteRelMatchesAsync(int rtA, int rtB, int rtC, int idP, int idC)
        {
            await this.D.Execute<DeleteRelWhereInput, bool>(
                new DeleteRelWhereTool(),
                new DeleteRelWhereInput(rtA, rtB, rtC, idP, idC, this._t));
        }

        /// <inheritdoc cref="DeleteRelMatchesAsync(int, int, int, int, int)"/>
        public System.Threading.Tasks.Task DeleteRelMatchesAsync(Rel rel)
            => this.DeleteRelMatchesAsync((int)rel.rtA, rel.rtB, rel.rtC, rel.idP, rel.idC);

        /// <summary>Updates an existing rel's <c>b</c>/<c>c</c>/<c>seq</c> in place by rel id.</summary>
        public async System.Threading.Tasks.Task UpdateRelBCSeqAsync(int relId, int rtB, int rtC, int seq)
        {
            await this.D.Execute<UpdateRelFieldInput, bool>(
                new UpdateRelFieldTool(),
                new UpdateRelFieldInput(relId, new[]
                {
                    new FieldUpdate("b", rtB),
                    new FieldUpdate("c", rtC),
                    new FieldUpdate("seq", seq),
                }, this._t));
        }

        /// <summary>Sets the sequence position of all relations matching <paramref name="rtA"/>/<paramref name="idP"/>/<paramref name="idC"/>.</summary>
        public async System.Threading.Tasks.Task UpdateRelSeqAsync(int rtA, int idP, int idC, int seq)
        {
            // This matches on rtA, idP and idC, so every matching rel gets the same seq value.
            await this.D.Execute<UpdateRelSeqInput, bool>(
                new UpdateRelSeqTool(),
                new UpdateRelSeqInput(rtA, idP, idC, seq, this._t));
        }

        /// <summary>Gets the next rel sequence number for the given relationship type and parent object.</summary>
        public async System.Threading.Tasks.Task<int> GetRelNextSequenceAsync(int rtA, int idP)
        {
            var result = await this.D.Execute<NextSequenceInput, int>(
                new NextSequenceTool(),
                new NextSequenceInput(rtA, idP, this._t));
            // Value is returned without checking Success, so a failed lookup returns 0.
            return result.Value;
        }

        /// <summary>
        /// Fetches tier-1 result rows under a source relation match, filtered by the result
        /// objects' <paramref name="resultObjTypeIds"/>, <paramref name="resultObjBValues"/> and
        /// <paramref name="resultObjCValues"/>, and optionally by <paramref name="relTypeIds"/>
        /// and <paramref name="excludeObjIds"/> (empty list if none).
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Telbevex.Base.CompositeObjects.Tier1>> GetTier1ForApiAsync(
            int sourceRtA,
            int sourceRtB,
            int sourceParentId,
            int sourceChildId,
            System.Collections.Generic.IReadOnlyList<int> resultObjTypeIds,
            System.Collections.Generic.IReadOnlyList<int> resultObjBValues,
            System.Collections.Generic.IReadOnlyList<int> resultObjCValues,
            System.Collections.Generic.IReadOnlyList<int> relTypeIds = null,
            System.Collections.Generic.IReadOnlyList<int> excludeObjIds = null)
        {
            var result = await this.D.Execute<Tier1Input, System.Collections.Generic.List<Telbevex.Base.CompositeObjects.Tier1>>(
                new Tier1Tool(),
                new Tier1Input(sourceRtA, sourceRtB, sourceParentId, sourceChildId, resultObjTypeIds, resultObjBValues, resultObjCValues, relTypeIds, excludeObjIds, this._t));
            return result.Value ?? new System.Collections.Generic.List<Telbevex.Base.CompositeObjects.Tier1>();
        }

        /// <summary>
        /// Tier-1 matches of the children of <paramref name="idP"/> over the relation types
        /// <paramref name="rtAs"/>, filtered by the children's A and B values.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Telbevex.Base.CompositeObjects.Tier1>> GetRelChildMatchesAsTier1Async(
            int idP,
            System.Collections.Generic.IReadOnlyList<int> rtAs,
            System.Collections.Generic.IReadOnlyList<int> childAs = null,
            System.Collections.Generic.IReadOnlyList<int> childBs = null)
            => this.GetTier1ForApiAsync(0, 0, idP, 0, childAs, childBs, null, rtAs, null);

        /// <summary>
        /// Rels of type 30 whose parent is the given ruleset.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<Rel>> GetActivityRulesetAppliesToAsync(
            int ruleset_id)
            => this.GetRelChildMatchesAsync((int)RelTypes.ActivityRuleset_AppliesToWorldObj, new System.Collections.Generic.List<int> { ruleset_id });
    }
}
