/*
 * Fetches the planned rulesets the ActivityExchange API reports as pertinent to a spreadsheet temp
 * table and rebuilds each one as an ActivityRuleset. It uses the same pipeline, client and GET
 * sequence as the data attribute tool and checks the fault part of the response. It then maps the
 * returned entries one by one into a new list.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

/// <summary>
/// Lists the planned rulesets pertinent to the given spreadsheet temp table.
/// </summary>
public sealed class FindAllPertinentSpreadsheetPlannedRulesetsTool
    : IAETool<FindAllPertinentSpreadsheetPlannedRulesetsInput, List<ActivityRuleset>>
{
    public string ToolId => "ae.spreadsheet.find-pertinent-planned-rulesets";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };

    public string BusyLabel(FindAllPertinentSpreadsheetPlannedRulesetsInput _) => "Loading planned rulesets...";

    public async Task<AEToolResult<List<ActivityRuleset>>> ExecuteAsync(
        FindAllPertinentSpreadsheetPlannedRulesetsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var apiClient = await pipe.ApiAsync();
        var response = await apiClient.Spreadsheet_PertinentPlannedRulesets_GETAsync(
            (int?)pipe.currentUser.id, (int?)pipe.proj_id, (int?)pipe.teamTelbevex_id,
            input.TempTableRef ?? string.Empty, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(response?.Item1, "AE/Spreadsheet/PertinentPlannedRulesets");

        var results = new List<ActivityRuleset>();
        // A null response or payload gives an empty list rather than an error, and null entries
        // are skipped, so the result can be shorter than the returned collection.
        if (response?.Item2 is not null)
        {
            foreach (var obj in response.Item2)
            {
                if (obj is null) continue;
                // The object is created from the entry's A value read as an ObjTypes, and the cast
                // throws InvalidCastException if that type does not yield an ActivityRuleset.
                var ruleset = (ActivityRuleset)Obj.ObjFromType((ObjTypes)obj.A);
                ruleset.id = obj.Id;
                ruleset.B = (ActivityRuleset.Category)obj.B;
                ruleset.C = obj.C;
                // A null D is stored as an empty string, while the other values are copied as they
                // come.
                ruleset.D = obj.D ?? string.Empty;
                ruleset.E = obj.E;
                results.Add(ruleset);
            }
        }

        return AEToolResult<List<ActivityRuleset>>.Ok(results, new TrafficRouterCallInfo(ToolId));
    }
}

public sealed record FindAllPertinentSpreadsheetPlannedRulesetsInput(string TempTableRef);
