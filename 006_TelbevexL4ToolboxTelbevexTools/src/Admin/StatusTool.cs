using System;
using System.Collections.Generic;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// One database row - a row of the status grid. `db status` only enumerates and inventories.
/// </summary>
public sealed record DbStatusRow(
    string Server,            // the server as given (alias or server name)
    string Name,
    bool IsSystem,            // sys.databases.is_system
    string State,             // sys.databases.state_desc
    string RecoveryModel,     // sys.databases.recovery_model_desc
    int CompatibilityLevel,   // sys.databases.compatibility_level
    string Collation,         // sys.databases.collation_name
    DateTime CreateDate,      // sys.databases.create_date
    double DataMb,            // data file size in MB
    double LogMb,             // log file size in MB
    string Shape,             // classification of the database
    bool HasVersionTable,     // the `version` table is present
    int? Version,             // version.version, when present
    string? Generation,       // version.datecreation, when present
    bool? HasChangeTicks,     // change ticks present, null until known
    int ProcCount,            // number of procedures
    int ViewCount,            // number of views
    long Objs,                // object count - reported only
    long Rels,                // relation count - reported only
    long Dats,                // database count - reported only
    long Changes,             // change counter - reported only
    DateTime? LastChange,     // last change - reported only
    string? Error,            // per-database isolation: the query error, others still reported
    string? ProbeLogin,       // the login that overrode a denial
    IReadOnlyList<DbStatusUsage> Usages);

/// <summary>One server - its product version, discovered over the instance connection.</summary>
public sealed record DbStatusServer(
    string Server,
    string ServerName,        // SERVERPROPERTY('ServerName')
    string Edition,           // Express / Standard / Developer (...) from SERVERPROPERTY('Edition')
    string ProductVersion,    // SERVERPROPERTY('ProductVersion'), e.g. "16.0.1135.2"
    string ProductLevel,      // SERVERPROPERTY('ProductLevel') - RTM / SPx
    string VersionLine,       // @@VERSION - the SQL Server product line
    bool FullTextInstalled,
    int DatabaseCount,        // real (non-system) databases this server carries
    string? ListingLogin,
    string? Error);
