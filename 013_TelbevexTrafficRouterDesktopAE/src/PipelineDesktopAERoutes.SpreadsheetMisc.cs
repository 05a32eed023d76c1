/*
 * Wraps spreadsheet operations as routes that each have two paths to the same result:
 * GetFromAdoAsync works through a Query_ADO built on pipeline.db, and GetFromApiAsync calls
 * pipeline.api with the current user, project and team ids. BuildSpreadsheetTempTableRoute returns
 * a temp table reference and records it in pipeline.active_temp_tables. The other routes take such
 * a reference as tempTableRef and act on that table: they add or remove columns, list available
 * attributes or rulesets, or load the final results. The routes that return int return the
 * constant 1 on success, not a count.
 */
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.DataInterfaces;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopAE;

/// <summary>
/// Adds a planned column for ruleset _rs_id to the temp table named by _tempTableRef.
/// </summary>
public class AddPlannedColumnRoute : BaseDesktopAERoute<int>
{
   private readonly string _tempTableRef;
   private readonly int _rs_id;

   public AddPlannedColumnRoute(PipelineDesktopAE pipeline, string tempTableRef, int rs_id)
       : base(pipeline)
   {
      _tempTableRef = tempTableRef;
      _rs_id = rs_id;
   }

   public override async Task<int> GetFromAdoAsync()
   {
      var q = new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);

      // Task.Run moves the Query_ADO call onto a thread-pool thread so the awaiting caller is not
      // blocked while it runs.
      await Task.Run(() => q.AddPlannedColumn(_rs_id));

      // The constant 1 only signals completion; both paths return it whatever the call changed.
      return 1;
   }

   public override async Task<int> GetFromApiAsync()
   {
      await pipeline.api.AddPlannedColumn_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _rs_id, _tempTableRef);

      return 1;
   }
}

/// <summary>
/// Adds a template attribute data column for _da_id to the temp table. Unlike its siblings, the ADO
/// path awaits the Query_ADO call directly instead of wrapping it in Task.Run.
/// </summary>
public class AddTemplateAttributeDataColumnRoute : BaseDesktopAERoute<int>
{
   private readonly string _tempTableRef;
   private readonly int _da_id;

   public AddTemplateAttributeDataColumnRoute(PipelineDesktopAE pipeline, string tempTableRef, int da_id)
       : base(pipeline)
   {
      _tempTableRef = tempTableRef;
      _da_id = da_id;
   }

   public override async Task<int> GetFromAdoAsync()
   {
      await new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id)
          .AddTemplateAttributeDataColumn(_da_id);

      return 1;
   }

   public override async Task<int> GetFromApiAsync()
   {
      await pipeline.api.AddTemplateAttributeDataColumn_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _da_id, _tempTableRef);

      return 1;
   }
}

/// <summary>
/// Creates the spreadsheet temp table from _sourceActivityTable and hands its reference back for
/// the other routes to use.
/// </summary>
public class BuildSpreadsheetTempTableRoute : BaseDesktopAERoute<string>
{
   private readonly string _sourceActivityTable;
   private readonly int _teamAE_id;

   public BuildSpreadsheetTempTableRoute(PipelineDesktopAE pipeline, string sourceActivityTable, int teamAE_id)
       : base(pipeline)
   {
      _sourceActivityTable = sourceActivityTable;
      _teamAE_id = teamAE_id;
   }

   public override async Task<string> GetFromAdoAsync()
   {
      // Both paths reject a null or empty source table before touching the database or the API.
      if (string.IsNullOrEmpty(_sourceActivityTable))
         throw new ArgumentException("Invalid spreadsheet reference (sourceActivityTable was empty).");

      var q = new Query_ADO(pipeline.db, pipeline.currentUser.id);

      await Task.Run(() => q.BuildTempTable(_teamAE_id, _sourceActivityTable));

      // The reference is read from the query object after BuildTempTable runs, so it must not be
      // read any earlier.
      var temp = q.tempTableRef;

      // Registers the table in the pipeline's active list under a fixed label, so the pipeline
      // keeps a record of the temp tables it has created.
      pipeline.active_temp_tables.Add(temp, "Spreadsheet BuildTempTable", "");

      return temp;
   }

   public override async Task<string> GetFromApiAsync()
   {
      if (string.IsNullOrEmpty(_sourceActivityTable))
         throw new ArgumentException("Invalid spreadsheet reference (sourceActivityTable was empty).");

      // The null-conditional turns a null response into a null reference, which the check below
      // reports the same way as an empty one.
      var temp = (await pipeline.api.BuildTempTableForSpreadsheet_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _teamAE_id, _sourceActivityTable))?.TheString;

      if (string.IsNullOrEmpty(temp))
         throw new Exception("BuildTempTableForSpreadsheet returned an empty temp table reference.");

      pipeline.active_temp_tables.Add(temp, "Spreadsheet BuildTempTable", "");

      // Only the API path writes a timestamp into callinfo.
      callinfo.AddTimestamp($"Spreadsheet temp table built: '{temp}'.");

      return temp;
   }
}

public class FindAllAvailableDataAttsRoute : BaseDesktopAERoute<List<DataAtt>>
{
   private readonly string _tempTableRef;

   public FindAllAvailableDataAttsRoute(PipelineDesktopAE pipeline, string tempTableRef)
       : base(pipeline)
   {
      _tempTableRef = tempTableRef;
   }

   public override async Task<List<DataAtt>> GetFromAdoAsync()
   {
      var q = new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);

      return await Task.Run(() => q.FindAllAvailableDataAtts());
   }

   public override async Task<List<DataAtt>> GetFromApiAsync()
   {
      var dabs_core = await pipeline.api.FindAllAvailableDataAtts_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _tempTableRef);

      var dabs = new List<DataAtt>();

      // A null API result gives an empty list rather than null; each returned item is converted by
      // A2B_Obj.GetDab.
      if (dabs_core != null)
         foreach (var dab_core in dabs_core)
            dabs.Add(A2B_Obj.GetDab(dab_core));

      return dabs;
   }
}

public class FindAllPertinentPlannedRulesetsRoute : BaseDesktopAERoute<List<ActivityRuleset>>
{
   private readonly string _tempTableRef;

   public FindAllPertinentPlannedRulesetsRoute(PipelineDesktopAE pipeline, string tempTableRef)
       : base(pipeline)
   {
      _tempTableRef = tempTableRef;
   }

   public override async Task<List<ActivityRuleset>> GetFromAdoAsync()
   {
      var q = new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);

      return await Task.Run(() => q.FindAllPertinentPlannedRulesets());
   }

   public override async Task<List<ActivityRuleset>> GetFromApiAsync()
   {
      var rs_core = await pipeline.api.FindAllPertinentPlannedRulesets_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _tempTableRef);

      var rss = new List<ActivityRuleset>();

      // As with the data attributes, a null result gives an empty list and each item is converted
      // one by one.
      if (rs_core != null)
         foreach (var r in rs_core)
            rss.Add(A2B_Obj.Go(r));

      return rss;
   }
}

/// <summary>
/// Loads the final spreadsheet results for the attributes in _qabs from the temp table.
/// </summary>
public class LoadSpreadsheetFinalResultsRoute : BaseDesktopAERoute<QueryResults>
{
   private readonly List<QueryAttributeBase> _qabs;
   private readonly string _tempTableRef;

   public LoadSpreadsheetFinalResultsRoute(PipelineDesktopAE pipeline, List<QueryAttributeBase> qabs, string tempTableRef)
       : base(pipeline)
   {
      _qabs = qabs;
      _tempTableRef = tempTableRef;
   }

   public override async Task<QueryResults> GetFromAdoAsync()
   {
      var q = new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);

      return await Task.Run(() => q.LoadFinalResultsAsync(_qabs));
   }

   public override async Task<QueryResults> GetFromApiAsync()
   {
      var parameter = new FinalResultsParameter();

      parameter.untrusted_user_id = pipeline.currentUser.id;

      parameter.proj_id = pipeline.proj_id;

      parameter.teamTelbevex_id = pipeline.teamTelbevex_id;

      parameter.qabs = _qabs;

      parameter.tempTableRef = _tempTableRef;

      // The API path packs all arguments into one FinalResultsParameter and sends it as a single
      // JSON string.
      string _parameter = parameter.SerializeToJson();

      var payload = await pipeline.api.LoadFinalResults_POSTAsync(_parameter);
      
      if (payload == null)
         throw new Exception("LoadFinalResults returned a null payload.");

      // Item1 holds the server's call info and Item2 holds the results. The call info is merged
      // into callinfo before the error check, so its messages are kept even when the next step
      // throws.
      if (payload.Item1 != null)
         callinfo.AppendAndUpdate(A2B_TrafficRouterCallInfo.Go(payload.Item1));

      if (payload.Item1 != null && payload.Item1.ExceptionEncountered == true)
         throw new Exception("Error loading spreadsheet results. " + payload.Item1.Msgs?.LastOrDefault());

      return A2B_SpreadsheetQuery.Go(payload.Item2);
   }
}

/// <summary>
/// Removes a column from the temp table; _colType and _param1 are passed through unchanged to
/// either path.
/// </summary>
public class RemoveSpreadsheetColumnRoute : BaseDesktopAERoute<int>
{
   private readonly string _tempTableRef;
   private readonly int _colType;
   private readonly int _param1;

   public RemoveSpreadsheetColumnRoute(PipelineDesktopAE pipeline, string tempTableRef, int colType, int param1)
       : base(pipeline)
   {
      _tempTableRef = tempTableRef;
      _colType = colType;
      _param1 = param1;
   }

   public override async Task<int> GetFromAdoAsync()
   {
      var q = new Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);

      await Task.Run(() => q.RemoveColumn(_colType, _param1));

      return 1;
   }

   public override async Task<int> GetFromApiAsync()
   {
      await pipeline.api.RemoveColumn_DELETEAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _colType, _param1, _tempTableRef);

      return 1;
   }
}
