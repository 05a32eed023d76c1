/*
 * Gives DataRow lookups by column name that return null instead of throwing when the row's table
 * has no such column.
 */
using System.Data;

namespace Telbevex.Ext.ADO.Extensions;

public static class EDataTable
{
    public static object GetValue(this DataRow row, string column)
    {
        if (!row.Table.Columns.Contains(column)) return null;
        return row[column];
    }

    public static object Item(this DataRow row, string column)
    {
        if (!row.Table.Columns.Contains(column)) return null;
        return row[column];
    }

}
