/*
 * Imports activity rulesets from JSON files the user picks. Go deserialises each file into
 * SimpleActivityTypes and passes them to ImportAsync, one file at a time. For each item,
 * ImportAsync creates a ruleset in a container resolved from its backslash path, names it, and
 * writes its verb, scope and restriction flag. It then hands the ruleset's template to
 * Step4_AddAttributes. That step links the item's attributes in JSON order, reusing an existing
 * attribute when name, type and long description match and creating one otherwise, and places each
 * in an attribute set or a folder. The busy indicator is updated throughout and cleared in the
 * finally block, and any exception becomes one error notification.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Win32;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.WpfInterop;

using Telbevex.Base.JsonMapping;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
    public class ImportRulesetsFromFile : ImportRulesetsBase
    {
        /// <summary>
        /// Files are imported in the order the dialog returns them. Every step, including per-file
        /// work, sits inside one try block, so the first exception ends the batch.
        /// </summary>
        public static async Task Go(Base_VM parent_vm)
        {
            try
            {
                OpenFileDialog ofd = new();
                ofd.Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*";
                ofd.Multiselect = true;
                // ShowDialog returns a nullable bool, and only true proceeds; cancelling skips
                // straight to the finally block, which clears the busy status.
                var dr = ofd.ShowDialog();

                // file_index is 1-based and used only for the status text, e.g. "Deserialising
                // JSON file 2 of 3...".
                int file_index = 1;
                if (dr == true)
                {
                    foreach (var file in ofd.FileNames)
                    {

                        parent_vm.Update_Busy_Status(true, $"Deserialising JSON file {file_index} of {ofd.FileNames.Count()}...");

                        SimpleActivityTypes? sats = SimpleActivityTypes.DeserializeFromPath(file);
                        // A file that yields null or no items stops the whole batch with a
                        // message. Files after it are not imported and the completion message is
                        // not shown, while files imported before it stay in place.
                        if (sats == null || sats.Count == 0)
                        {
                            Display2.MessageDialog("Nothing", "No results deserialised from source file.");
                            return;
                        }

                        // Awaited per file, so files import one after another, never concurrently.
                        await ImportAsync(parent_vm, sats);

                        ++file_index;
                    }

                    // Reached only when every file was processed without an exception or an early
                    // return.
                    Display2.MessageDialog("Complete", "Import completed successfully.");
                }
            }
            catch (Exception ex)
            { 
                // Only the exception message is shown; nothing here reverses rulesets or
                // attributes written before the failure.
                Display.Notify("Error", ex.Message, Display2.Category.Error); 
            }
            finally
            {
                parent_vm.Update_Busy_Status(false);
            }
        }
        
        /// <summary>
        /// Turns every item in sats into a new ruleset with template attributes.
        /// LoadedSimpleAttributes lives for this one call, so an attribute found or created for one
        /// ruleset is reused by later rulesets in the same batch without another store lookup.
        /// </summary>
        internal static async Task ImportAsync(Base_VM parent_vm, SimpleActivityTypes sats )
        {

            List<DataAtt> LoadedSimpleAttributes = new();

            // Project-level attribute folders, loaded once up front.
            var folders = new AttributeFolderTree(GeneralContext.projAE?.id ?? 0);
            // Without a current project, the tree built for id 0 is kept and no folder read is
            // attempted.
            if (GeneralContext.projAE != null)
            {
                try
                {
                    folders = await ProjectControl.Attributes.AttributeFolders.ReadAsync(GeneralContext.projAE.id);
                }
                catch (Exception)
                {
                    // placement is best-effort: a folder-load failure must not abort the import
                    folders = new AttributeFolderTree(0);
                }
            }

            int count = 0;
            foreach (SimpleActivityType sat in sats)
            {
                // The progress value is the zero-based count against a max of sats.Count, while
                // the text is 1-based: the first of five items shows "Importing 1 of 5" with value
                // 0.
                parent_vm.Update_Busy_Status(true, $"Importing {count+1} of {sats.Count}: '{sat.FullPath}'...", value: count, max: sats.Count);

                // FullPath carries folder segments and the ruleset name separated by backslashes,
                // e.g. "Site\Checks\Daily". The whole array goes to Step2 to resolve the
                // container, and the last segment, "Daily", becomes the ruleset's name below.
                var folder_path_array = sat.FullPath.Split('\\');
                // The resulting id is the container the new ruleset is created under.
                int container_id = await Step2_GetDeepestParentOfFolderPath(folder_path_array.ToList(), 0, App.Proj_or_TeamAE().id);

                // WorkflowType is cast directly to the ruleset category. Item1 of the returned
                // pair is the new ruleset, and Item2 is its template, which later receives the
                // attributes.
                var loaded_rs_and_template = await AddNewRuleset.CreateNewRuleset((ActivityRuleset.Category)sat.WorkflowType, GeneralContext.projAE!.id,  container_id);

                string name = folder_path_array.Last();
                // Renames the freshly created ruleset to the final path segment.
                await ((DomainTools)Tools.AE).UpdateObjDAsync(loaded_rs_and_template.Item1.id, "", name);

                // Write the workflow's own metadata back onto its system atts: verb, scope and restriction flag.
                int verb_id = loaded_rs_and_template.Item1.SystemAtts[0].DataRec.idD;
                // The verb is written unconditionally; scope and the restriction flag below are
                // written only when the item supplies them.
                await ((DomainTools)Tools.AE).UpdateStringByRowIdAsync(verb_id, sat.Verb);

                if (!string.IsNullOrEmpty(sat.ScopeDescription))
                {
                    // An empty or null scope leaves whatever the new ruleset already holds in
                    // system att 8.
                    int scope_id = loaded_rs_and_template.Item1.SystemAtts[8].DataRec.idD;
                    await ((DomainTools)Tools.AE).UpdateStringByRowIdAsync(scope_id, sat.ScopeDescription);
                }

                // Restriction flag is optional; when absent the new ruleset keeps its own default.
                if (sat.RWF.HasValue)
                {
                    int rwf_id = loaded_rs_and_template.Item1.SystemAtts[9].DataRec.idD;
                    // The nullable value is stored through its string form.
                    await Tools.AE.UpdateStringByRowIdAsync(rwf_id, sat.RWF.Value.ToString());
                }

                // Each ruleset gets its own Step4 pass. folders and LoadedSimpleAttributes carry
                // across passes, while set ids, set memberships and repeat shadows are rebuilt
                // inside each pass.
                await Step4_AddAttributes(loaded_rs_and_template.Item1, loaded_rs_and_template.Item2, sat.Attributes, LoadedSimpleAttributes, folders);

                ++count;
            }
        }

        // Defensive read of a json-loaded system attribute. These selects can come back empty or partially
        // materialised, so the index is checked before use.
        private static string SafeSysAtt(DataAtt? a, DataAtt.SysAttIdx idx)
        {
            // Any missing link — null attribute, null list, index past the end, null entry or null
            // row — yields an empty string, so callers can compare the result without their own
            // null checks.
            if (a?.SystemAtts == null) return string.Empty;
            int i = (int)idx;
            if (i < 0 || i >= a.SystemAtts.Count) return string.Empty;
            return a.SystemAtts[i]?.DataRec?.vString() ?? string.Empty;
        }

        // Find a project set by name (case-insensitive), or create one, and file it in its intended folder
        // if it is not filed yet. Empty name files nothing.
        private static async Task<int> FindOrCreateSetAsync(string setName, string setFolderPath,
                                                            Dictionary<string, int> setIds,
                                                            AttributeFolderTree folders)
        {
            // Trimming lets " Pumps " and "pumps" share one cache entry, since the setIds
            // dictionary built in Step4_AddAttributes ignores case.
            setName = setName?.Trim();
            if (string.IsNullOrEmpty(setName) || GeneralContext.projAE == null) return 0;

            // A cached id returns without touching the store or folders again, even a non-positive
            // one, so folder filing runs at most once per set name per Step4 pass.
            if (setIds.TryGetValue(setName, out int cached)) return cached;

            int projectId = GeneralContext.projAE.id;

            var existing = (await AttributeSets.ListAsync(projectId))
                .FirstOrDefault(f => string.Equals(f.Name, setName, StringComparison.OrdinalIgnoreCase));
            // An existing set whose name matches, ignoring case, is reused; a new set is created
            // only when none matches.
            int setId = existing is not null
                ? existing.Id
                : await AttributeSets.CreateAsync(projectId, setName);

            setIds[setName] = setId;

            // Filing needs both a positive set id and a folder tree with a positive ProjectId.
            if (setId > 0 && folders.ProjectId > 0)
                await ProjectControl.Attributes.AttributeFolders.FileAtPathIfUnfiledAsync(folders, setFolderPath, setId);

            return setId;
        }

        // Place a LOOSE attribute (not a member of any set) under its declared folder - but only while
        // it is not filed yet, so manual placement survives. Set membership is handled by PlaceInSetAsync.
        private static async Task FileLooseAsync(string setName, string folderPath, int attributeId,
                                                 AttributeFolderTree folders, HashSet<int> inASet)
        {
            // Nothing is filed for a non-positive attribute id or a folder tree without a positive
            // ProjectId.
            if (attributeId <= 0 || folders.ProjectId <= 0) return;
            if (!string.IsNullOrWhiteSpace(setName)) return;     // set members are handled below
            if (inASet.Contains(attributeId)) return;            // already in some set - leave it there
            await ProjectControl.Attributes.AttributeFolders
                .FileAtPathIfUnfiledAsync(folders, folderPath, attributeId);
        }

        // Attributes already listed in ANY project set.
        private static async Task<HashSet<int>> MembersOfAnySetAsync()
        {
            // Without a project the result is empty, so every attribute counts as set-free until
            // PlaceInSetAsync records one.
            if (GeneralContext.projAE == null) return new HashSet<int>();
            var sets = await AttributeSets.ListAsync(GeneralContext.projAE.id);
            var map  = await AttributeSets.MemberIdsAsync(sets.Select(x => x.Id));
            // Flattens each set's member list into one collection, so an id listed in several sets
            // appears once.
            return map.Values.SelectMany(l => l).ToHashSet();
        }

        /// <summary>
        /// Adds attributeId to the named set only when it is in no set yet and the set has no
        /// member with the same name. After adding, the id goes into inASet and any folder
        /// placement is removed.
        /// </summary>
        private static async Task PlaceInSetAsync(string setName, string setFolderPath, int attributeId,
                                                  string attributeName, Dictionary<string, int> setIds,
                                                  AttributeFolderTree folders, HashSet<int> inASet)
        {
            if (attributeId <= 0) return;   // (re)use failed; nothing to place

            int setId = await FindOrCreateSetAsync(setName, setFolderPath, setIds, folders);
            if (setId <= 0) return;         // no set declared

            // Any membership at all takes precedence over the folder: set first, then file as a fallback.
            if ((await AttributeSets.MemberIdsAsync(
                        (await AttributeSets.ListAsync(GeneralContext.projAE!.id)).Select(x => x.Id)))
                    .Values.Any(l => l.Contains(attributeId)))
                return;   // already in some set - leave it there

            // The set already has a member of that name: judge by name within this set.
            if ((await AttributeSets.MembersAsync(setId, setName.Trim()))
                    .Any(m => string.Equals(m.D, attributeName, StringComparison.OrdinalIgnoreCase)))
                return;

            await AttributeSets.AddMemberAsync(setId, attributeId);
            inASet.Add(attributeId);
            // A set member belongs with its siblings, so any stray folder placement goes.
            if (folders.IsFiled(attributeId))
                await ProjectControl.Attributes.AttributeFolders.UnfileAsync(attributeId, folders);
        }

        // Types that arrive without their own object: reused from the project's library, or created as
        // a lookup list. They share one import path rather than a switch arm apiece.
        private static bool IsLibraryType(DataAtt.DataTypes t) =>
            t != DataAtt.DataTypes.SectionHeader &&
            t != DataAtt.DataTypes.AttachmentBlock &&
            t != DataAtt.DataTypes.ImageBlock &&
            t != DataAtt.DataTypes.SetHeader &&
            t != DataAtt.DataTypes.TextBlock &&
            t != DataAtt.DataTypes.HyperlinkBlock;

        /// <summary>
        /// Walks attribs in order and links each resulting attribute to the template at the next
        /// row position, so template order follows the JSON order of the items that produced a
        /// link. Skipped items leave no gap.
        /// </summary>
        private static async Task Step4_AddAttributes ( ActivityRuleset rs, ActivityTemplate template, List<SimpleAttribute> attribs, List<DataAtt> LoadedSimpleAttributes, AttributeFolderTree folders)
        {
            // Snapshot taken once per pass; PlaceInSetAsync adds to it as members are placed.
            var inASet = await MembersOfAnySetAsync();

            // ++row - 1 hands out 0, 1, 2 and so on: the first link gets position 0 and leaves row
            // at 1.
            int row = 0;
            List<int> added_attributes = new();
            // Case-insensitive keys let set names that differ only in case share one id within
            // this pass.
            Dictionary<string, int> setIds = new(StringComparer.OrdinalIgnoreCase);

            // Repeated shadows, remembered per slot so a run of attributes lands on ONE
            // shadow per instance instead of each creating another.
            int repeatSlot = 0;
            // Each repeated SetHeader replaces this list rather than adding to it.
            List<DataAtt> repeatShadows = new();
            
            foreach(var attrib in attribs)
            {
                // The integer from the JSON is cast straight to the enum.
                DataAtt.DataTypes a_dataType = (DataAtt.DataTypes)attrib.DataType;
                string a_desc = attrib.Name;
                // Null when the item has no Verbose. Because SafeSysAtt never returns null, such
                // an item never matches a cached or stored attribute below.
                string? a_verbose = attrib.Verbose?.ToLower();

                // A section or set header ends any active repeat run; a repeated SetHeader starts
                // a new one in its own case further down.
                if (a_dataType is DataAtt.DataTypes.SectionHeader or DataAtt.DataTypes.SetHeader)
                    repeatSlot = 0;
                // Every library attribute after a repeated item set joins that instance's shadow.
                else if (repeatSlot > 1 && IsLibraryType(a_dataType))
                {
                    var shadow = repeatShadows.FirstOrDefault(s =>
                        string.Equals(s.D, a_desc, StringComparison.OrdinalIgnoreCase));
                    // With no shadow of that name, or one already linked, the item is skipped:
                    // nothing is created or linked and row is unchanged.
                    if (shadow is null || added_attributes.Contains(shadow.id)) continue;

                    added_attributes.Add(shadow.id);
                    await ((DomainTools)Tools.AE).CreateRelAsync(template.id, shadow.id,
                            RelTypes.ActivityTemplate_Attribute, 0, 0, ++row - 1);
                    continue;
                }
                
                switch(a_dataType)
                {
                    // The ten value types share one path: a cached match first, then a store
                    // lookup by name, then creation.
                    case DataAtt.DataTypes.String:
                    case DataAtt.DataTypes.Numeric:
                    case DataAtt.DataTypes.Currency:
                    case DataAtt.DataTypes.Date:
                    case DataAtt.DataTypes.Time:
                    case DataAtt.DataTypes.Boolean:
                    case DataAtt.DataTypes.PickList:
                    case DataAtt.DataTypes.Hyperlink:
                    case DataAtt.DataTypes.Barcode:
                    case DataAtt.DataTypes.GeoCoords:

                        // Look for candidate match first.
                        DataAtt da_loaded = LoadedSimpleAttributes!.FirstOrDefault(a => a.D == a_desc && a.C == a_dataType &&
                            SafeSysAtt(a, DataAtt.SysAttIdx.LongDescription).ToLower() == a_verbose);

                        if (da_loaded != null)
                        {
                            // Placement runs even when the attribute is already linked to this
                            // template, and before the link is made.
                            await PlaceInSetAsync(attrib.AttributeSet!, attrib.SetFolderPath!, da_loaded.id, a_desc, setIds, folders, inASet);
                            await FileLooseAsync(attrib.AttributeSet!, attrib.FolderPath!, da_loaded.id, folders, inASet);
                            // An attribute reached twice in one template is linked once, so
                            // repeats in the JSON add no second rel or row.
                            if (!added_attributes.Contains(da_loaded.id)) 
                            {
                                added_attributes.Add(da_loaded.id); 
                                
                                // Link the attribute to the template.
                                await ((DomainTools)Tools.AE).CreateRelAsync(template!.id, da_loaded.id, RelTypes.ActivityTemplate_Attribute, 0, 0, ++row - 1);                            
                            }
                        }
                        else
                        {
                            // A null result skips the item: nothing is reused, created or linked.
                            var existing_att_list = await ((DomainTools)Tools.AE).GetAttributeMatchingDAsync(a_desc);
                            if (existing_att_list != null)
                            {
                                #pragma warning disable
                                var name_and_datatype_match = existing_att_list?.FirstOrDefault(a => a.C == a_dataType &&
                                    SafeSysAtt(a, DataAtt.SysAttIdx.LongDescription).ToLower() == a_verbose);
                                #pragma warning restore

                                if (name_and_datatype_match != null)
                                {
                                    // Cached so later items and later rulesets in this batch find
                                    // it without another store lookup.
                                    LoadedSimpleAttributes.Add(name_and_datatype_match);
                                    await PlaceInSetAsync(attrib.AttributeSet!, attrib.SetFolderPath!, name_and_datatype_match.id, a_desc, setIds, folders, inASet);
                                    await FileLooseAsync(attrib.AttributeSet!, attrib.FolderPath!, name_and_datatype_match.id, folders, inASet);
                                    if (!added_attributes.Contains(name_and_datatype_match.id)) 
                                    { 
                                        added_attributes.Add(name_and_datatype_match.id); 

                                        await ((DomainTools)Tools.AE).CreateRelAsync(template!.id, name_and_datatype_match.id, RelTypes.ActivityTemplate_Attribute, 0, 0, ++row - 1);                   
                                    }
                                }
                                else if (Telbevex.Base.Business.AttributeKindRules.CanCreate(a_dataType))
                                {
                                    // The new attribute carries the JSON's own data type.
                                    DataAtt att = new() { B = 501, C = a_dataType, D = a_desc, E = DataAtt.Category.ActivityTemplate };

                                    // Create the object itself but don't pre-create system atts
                                    att = (DataAtt)await ((DomainTools)Tools.AE).CreateObjAndGetSystemAttsAsync((int)att.A,att.B, (int)att.C, att.D, (int)att.E);

                                    // Create the rel as well.
                                    Rel_Project_ActivityAttribute r = new()
                                    {
                                        idC = att.id,                  // Attribute
                                        idP = GeneralContext.projAE!.id  // Project
                                    };
                                    // The attribute is registered with the project before it is
                                    // linked to the template.
                                    await ((DomainTools)Tools.AE).CreateRelAsync(r);
                                    await ((DomainTools)Tools.AE).CreateRelAsync(template!.id, att.id, RelTypes.ActivityTemplate_Attribute, 0, 0, ++row - 1);

                                    // A freshly created id cannot already be linked, so no
                                    // Contains check is needed here.
                                    added_attributes.Add(att.id);
                                    LoadedSimpleAttributes.Add(att);    // for re-use next time round.
                                    // Unlike the reuse paths, placement here follows the template
                                    // link.
                                    await PlaceInSetAsync(attrib.AttributeSet!, attrib.SetFolderPath!, att.id, a_desc, setIds, folders, inASet);
                                    await FileLooseAsync(attrib.AttributeSet!, attrib.FolderPath!, att.id, folders, inASet);

                                    // Post-create updates on system attributes.
                                    
                                    // Now add the verbose name.
                                    if (attrib.Verbose != null && attrib.Verbose.Length > 0)
                                    {
                                        // The verbose text is written with its original casing,
                                        // although matching compares it lowercased.
                                        var dr_verbose = att.SystemAtts[(int)DataAtt.SysAttIdx.LongDescription].DataRec;
                                        if (dr_verbose != null)
                                        {
                                            await ((DomainTools)Tools.AE).UpdateStringByRowIdAsync(dr_verbose.idD, attrib.Verbose);
                                        }
                                    }

                                    // Pick-list items are written only for PickList attributes
                                    // with a non-empty item string.
                                    if (a_dataType == DataAtt.DataTypes.PickList && attrib.PickListItems != null && attrib.PickListItems.Length > 0)
                                    {
                                        var dr_verbose = att.SystemAtts[2].DataRec;   // pick list items
                                        if (dr_verbose != null)
                                        {
                                            await ((DomainTools)Tools.AE).UpdateStringByRowIdAsync(dr_verbose.idD, attrib.PickListItems);
                                        }

                                    }
                                }
                            }
                        }
                        break;

                    // These six types get a new object for every item; they are never matched or
                    // reused.
                    case DataAtt.DataTypes.SectionHeader:
                    case DataAtt.DataTypes.AttachmentBlock:
                    case DataAtt.DataTypes.ImageBlock:
                    case DataAtt.DataTypes.SetHeader:
                    case DataAtt.DataTypes.TextBlock:
                    case DataAtt.DataTypes.HyperlinkBlock:

                        // An item set needs its set before its object exists; without a set nothing is created.
                        int placedSetId = 0;
                        // A SetHeader with a blank set name, or whose set cannot be found or
                        // created, leaves before any object or rel exists, so row is not advanced.
                        if (a_dataType == DataAtt.DataTypes.SetHeader)
                        {
                            placedSetId = await FindOrCreateSetAsync(attrib.AttributeSet!, attrib.SetFolderPath!, setIds, folders);
                            if (placedSetId <= 0) break;
                        }
                        
                        var da_new = (DataAtt)await ((DomainTools)Tools.AE).CreateObjAndGetSystemAttsAsync((int)ObjTypes.DataAtt,(int)DataAtt.Category.ActivityTemplate,(int)a_dataType, a_desc, (int)DataAtt.Category.ActivityTemplate);

                        // Rel to Template
                        await ((DomainTools)Tools.AE).CreateRelAsync(template!.id, da_new.id, RelTypes.ActivityTemplate_Attribute, 0, 0, ++row - 1);
                        // Dispatches on the raw integer; only the six block and header types reach
                        // this switch.
                        switch (attrib.DataType)
                        {
                            case (int)DataAtt.DataTypes.AttachmentBlock:
                            case (int)DataAtt.DataTypes.ImageBlock:
                                var ref_file = new FileAddition();
                                // The file named by LocalFilename is loaded and stored as a blob,
                                // and the new object is then linked to the blob's id.
                                ref_file.LoadFromFilename(attrib.LocalFilename);
                                int file_id = await Tools.AE.WriteBlobAsync(ref_file);
                                Rel_Attribute_BlobFile rel = new ()
                                {
                                    idP = da_new.id,
                                    idC = file_id
                                };
                                await ((DomainTools)Tools.AE).CreateRelAsync(rel);
                                break;
                            case (int)DataAtt.DataTypes.SetHeader:
                                // A Slot above 1 is kept; null, 0 or negative becomes 1. For
                                // example, Slot 3 gives 3 and Slot 0 gives 1.
                                int slot = attrib.Slot is not null && attrib.Slot.GetValueOrDefault() > 1 ? attrib.Slot.Value : 1;

                                // Placed and slot-carrying set membership.
                                await ((DomainTools)Tools.AE).CreateRelAsync(da_new.id, placedSetId, RelTypes.SetHeader_AttributeSet, 0, 0, slot);

                                // Only an explicit true sets the flag; false or null leaves the
                                // default.
                                if (attrib.Comments == true)
                                {
                                    // 1008: comments attribute flag
                                    await ((DomainTools)Tools.AE).SetSystemAttBoolAsync(da_new.id, DataAtt.ATT_CommentsEnabled, true);
                                }

                                // Remember this instance's shadow so the run of attributes
                                // following it joins it instead of each creating another.
                                if (slot > 1)
                                {
                                    string att_set_name = attrib.AttributeSet!.Trim();
                                    // The shadows are taken from the set's members for this slot,
                                    // looked up by the trimmed set name.
                                    repeatShadows = await AttributeSets.ShadowsAsync(
                                        await AttributeSets.MembersAsync(placedSetId, att_set_name), slot);
                                    repeatSlot = slot;
                                }
                                break;

                            case (int)DataAtt.DataTypes.SectionHeader:
                                // Only an explicit true sets the exclusion.
                                if (attrib.ExcludeFromPdf == true)
                                {
                                    // 1006: exclude from activity PDF
                                    await ((DomainTools)Tools.AE).SetSystemAttBoolAsync(da_new.id, DataAtt.ATT_ExcludeFromPdf, true);
                                }
                                
                                // Also columns...
                                if (attrib.Columns is not null && attrib.Columns >= 1 && attrib.Columns <= 3)
                                {
                                    // 1007: columns
                                    await ((DomainTools)Tools.AE).SetSystemAttNumericAsync(da_new.id, DataAtt.ATT_SectionColumns, (int)attrib.Columns);
                                }
                                break;

                            case (int)DataAtt.DataTypes.TextBlock:
                            case (int)DataAtt.DataTypes.HyperlinkBlock:

                                // When the object's first system attribute has a row, the block's
                                // Verbose text is written into its long-description row.
                                if(da_new.SystemAtts[0].DataRec != null) 
                                {
                                    var dr_verbose = da_new.SystemAtts[(int)DataAtt.SysAttIdx.LongDescription].DataRec!;
                                    await ((DomainTools)Tools.AE).UpdateStringByRowIdAsync(dr_verbose.idD, attrib.Verbose);
                                }
                                break;

                        }
                        break;
                }
            }
        }

    }
}
