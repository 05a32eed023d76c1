/*
 * Drops a global temp table by name and swallows any error.
 */
#nullable disable

using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO
{
    public static class NativeCalls
    {
        public async static Task DropTableIfItExists(DbConn dbAE, string tableRef)
        {
            try
            {
                // Brackets are doubled for the [##...] identifier, then quotes for the OBJECT_ID
                // literal, so "a]b'" gives [##a]]b'] and 'tempdb..[##a]]b'']'. A null name becomes
                // empty.
                string identRef = (tableRef ?? "").Replace("]", "]]");
                string literalRef = identRef.Replace("'", "''");
                dbAE.ExNq($@"
IF OBJECT_ID('tempdb..[##{literalRef}]', 'U') IS NOT NULL
	DROP TABLE [##{identRef}]", 30, true);
            }
            catch
            {
                // outer attempted and failed - no problem
            }
        }
    }
}
