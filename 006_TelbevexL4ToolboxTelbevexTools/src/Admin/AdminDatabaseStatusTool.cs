/*
 * Fetches a database status report from the activity exchange API and reshapes it into immutable
 * records for tool callers. ExecuteAsync resolves the pipeline from ctx.Services, obtains the API
 * client, calls the status endpoint for the current user and checks the response. It then maps the
 * servers, databases and dangling usages through the private Server, Row and Usage converters.
 * Those converters turn null strings into "" and null collections into empty lists, leaving only a
 * few fields nullable.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Client.Generated;

using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// One entry per database as reported by the endpoint. Error, Version, HasChangeTicks and
/// LastChange stay nullable because Row passes them through unchanged, while every other string is
/// non-null after mapping.
/// </summary>
public sealed record DbStatusRow(
    string                  Server,
    string                  Name,
    bool                    IsSystem,
    string                  State,
    string                  RecoveryModel,
    int                     CompatibilityLevel,
    string                  Collation,
    DateTime                CreateDate,
    double                  DataMb,
    double                  LogMb,
    string                  Shape,
    bool                    HasVersionTable,
    int?                    Version,
    string                  Generation,
    bool?                   HasChangeTicks,
    int                     ProcCount,
    int                     ViewCount,
    long                    Objs,
    long                    Rels,
    long                    Dats,
    long                    Changes,
    DateTime?               LastChange,
    string?                 Error,
    string                  ProbeLogin,
    IReadOnlyList<DbStatusUsage> Usages);

/// <summary>
/// Per-server summary built by Server; Error is the only field here that can still be null.
/// </summary>
public sealed record DbStatusServer(
    string  Server,
    string  ServerName,
    string  Edition,
    string  ProductVersion,
    string  ProductLevel,
    string  VersionLine,
    bool    FullTextInstalled,
    int     DatabaseCount,
    string  ListingLogin,
    string? Error);

/// <summary>
/// Top-level result; Dangling holds usage entries that the endpoint lists separately from
/// Databases.
/// </summary>
public sealed record DbStatusResult(
    string                       MasterServer,
    string                       MasterDatabase,
    IReadOnlyList<DbStatusServer>Servers,
    IReadOnlyList<DbStatusRow>   Databases,
    IReadOnlyList<DbStatusUsage> Dangling);

/// <summary>
/// Empty input: the tool takes no parameters.
/// </summary>
public sealed record AdminDatabaseStatusInput;

public sealed class AdminDatabaseStatusTool : IAETool<AdminDatabaseStatusInput, DbStatusResult>
{
    public string                           ToolId           => "telbevex.admin.database-status";
    public ToolKind                         Kind             => ToolKind.Read;
    public bool                             IsIdempotent     => true;
    /// <summary>
    /// ExecuteAsync resolves this same pipeline type from ctx.Services, so it must be registered
    /// before the tool runs.
    /// </summary>
    public Type[]                           RequiresPipelines => new[] { typeof(global::Telbevex.Api.ActivityExchange.Session.PipelineActivityExchange) };
    public string[]                         Tags             => new[] { "telbevex", "admin", "database", "version", "read" };
    public string                           BusyLabel(AdminDatabaseStatusInput _) => "Scanning databases...";

    /// <summary>
    /// Copies each field positionally; null names and strings become "", while ids, category,
    /// project state and flags pass through as given.
    /// </summary>
    private static DbStatusUsage Usage(Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseUsageDto u)
        => new(u.ProjectId, u.ProjectName ?? "", u.AssetId, u.AssetName ?? "", u.ClientId, u.ClientName ?? "",
            u.Category, u.CategoryName ?? "", u.ProjectState, u.ProjectFlags, u.User ?? "",
            u.Server ?? "", u.Database ?? "");

    /// <summary>
    /// CreateDate and LastChange keep only their DateTime component. A null Usages array becomes an
    /// empty list, so consumers can iterate Usages without null checks.
    /// </summary>
    private static DbStatusRow Row(Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseStatusRowDto d)
        => new(d.Server ?? "", d.Name ?? "", d.IsSystem, d.State ?? "", d.RecoveryModel ?? "",
            d.CompatibilityLevel, d.Collation ?? "", d.CreateDate.DateTime, d.DataMb, d.LogMb,
            d.Shape ?? "", d.HasVersionTable, d.Version, d.Generation ?? "", d.HasChangeTicks, d.ProcCount, d.ViewCount,
            d.Objs, d.Rels, d.Dats, d.Changes, d.LastChange?.DateTime, d.Error, d.ProbeLogin ?? "",
            (d.Usages ?? System.Array.Empty<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseUsageDto>()).Select(Usage).ToList());

    private static DbStatusServer Server(Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseServerDto s)
        => new(s.Server ?? "", s.ServerName ?? "", s.Edition ?? "", s.ProductVersion ?? "", s.ProductLevel ?? "",
            s.VersionLine ?? "", s.FullTextInstalled, s.DatabaseCount, s.ListingLogin ?? "", s.Error);

    public async Task<AEToolResult<DbStatusResult>> ExecuteAsync(AdminDatabaseStatusInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe    = ctx.Services.Get<global::Telbevex.Api.ActivityExchange.Session.PipelineActivityExchange>();
        var api     = await pipe.ApiAsync();
        // When there is no current user, user id 0 is sent. The target is always the
        // ActivityExchange database.
        var resp    = await api.Admin_DatabaseStatus_GETAsync(pipe.currentUser?.id ?? 0, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange, ct);
        // The fault check on Item1 runs before the payload in Item2 is read.
        ApiShim.ThrowIfFaulted(resp?.Item1, "Telbevex/Admin/DatabaseStatus");
        // If either resp or its payload is null, the result below still returns Ok, with "" for
        // the master server and database and empty lists for all three collections.
        var d       = resp?.Item2;
        // ToolId is passed as call info so the result carries this tool's identifier.
        return AEToolResult<DbStatusResult>.Ok(new DbStatusResult(
            d?.MasterServer ?? "",
            d?.MasterDatabase ?? "",
            (d?.Servers ?? System.Array.Empty<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseServerDto>()).Select(Server).ToList(),
            (d?.Databases ?? System.Array.Empty<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseStatusRowDto>()).Select(Row).ToList(),
            (d?.Dangling ?? System.Array.Empty<Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_DatabaseUsageDto>()).Select(Usage).ToList()),
            new global::Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
