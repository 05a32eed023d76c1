/*
 * Exercises the SQL Server data layer's static helpers on hand-built DataRows, with no database
 * connection. It covers SQL literal escaping, the conversion rules of the row readers, and how
 * prefixed tier columns become typed objects and relations. The Row helper builds a one-row
 * DataTable, so each test states its columns and values inline.
 */
using System.Data;
using Microsoft.Azure.NotificationHubs;
using Telbevex.Base.Notifications;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Xunit;

namespace Telbevex.Tests.Ado;

/// <summary>The parts of the SQL Server data layer that run without a server.</summary>
public class AdoTests
{
    [Fact]
    public void Sql_literals_double_quotes_and_defuse_comment_dashes()
    {
        Assert.Equal("O''Brien", Module1.ReturnSQLString("O'Brien"));
        // A double dash is split into a Replicate('-',2) concatenation, so the finished literal
        // never contains a comment marker, while the overload given false removes the dashes
        // instead.
        Assert.Equal("a' + Replicate('-',2) + 'b", "a--b".ReturnSQLString());
        Assert.Equal("ab", Module1.ReturnSQLString("a--b", false));
        Assert.Equal("", Module1.ReturnSQLString(null));
    }

    static DataRow Row(params (string name, object value)[] cols)
    {
        var t = new DataTable();
        // A DBNull cell gets an object column so the row can hold it, and every other cell takes
        // its value's runtime type, so 2 makes an Int32 column and "1" a String column.
        foreach (var c in cols) t.Columns.Add(c.name, c.value == DBNull.Value ? typeof(object) : c.value.GetType());
        return t.Rows.Add(cols.Select(c => c.value).ToArray());
    }

    [Fact]
    public void Data_row_readers_follow_their_conversion_rules()
    {
        Assert.True(Row(("b", "1")).GetBoolFromDataRow("b"));
        Assert.False(Row(("b", "0")).GetBoolFromDataRow("b"));
        Assert.True(Row(("b", "True")).GetBoolFromDataRow("b"));
        Assert.True(Row(("b", 2)).GetBoolFromDataRow("b"));
        Assert.False(Row(("b", DBNull.Value)).GetBoolFromDataRow("b"));

        Assert.Equal(0, Helpers.GetIntFromDataRowObject(DBNull.Value));
        Assert.Equal(42, Helpers.GetIntFromDataRowObject("42"));
        Assert.Equal(0, Helpers.GetIntFromDataRowObject("x"));
        // A long is not converted: the reader gives -1 for it, while unparsable text such as "x"
        // gives 0.
        Assert.Equal(-1, Helpers.GetIntFromDataRowObject(42L));
    }

    [Fact]
    public void Tier_rows_become_typed_objects_and_relations()
    {
        // Columns follow a prefix scheme: o1 with id and a to e for the object, where o1a holds
        // its ObjTypes code, and r0 with id, idP, idC, rtA to rtC and Seq for the relation, where
        // r0rtA holds its RelTypes code.
        var dr = Row(("o1id", 7), ("o1a", (int)ObjTypes.User), ("o1b", 1), ("o1c", 99), ("o1d", "Ann"), ("o1e", 0),
                     ("r0id", 3), ("r0idP", 5), ("r0idC", 7), ("r0rtA", (int)RelTypes.Team_User), ("r0rtB", 1), ("r0rtC", 2), ("r0Seq", 0),
                     ("HasChildren", 1));

        var t1 = EComposite.GetNewTier1FromDataRow(null, dr);

        var user = Assert.IsType<User>(t1.o1);
        Assert.Equal((7, 99, "Ann"), (user.id, user.C, user.D));
        var rel = Assert.IsType<Rel_Team_User>(t1.rel0);
        Assert.Equal((5, 7, 1, 2), (rel.idP, rel.idC, (int)rel.rtB, (int)rel.rtC));
        Assert.True(t1.hasChildren);
    }

    [Fact]
    public void Rows_without_a_type_give_no_object_or_relation()
    {
        // A zero type code in o1a or r0rtA stands for no object or relation, so both readers
        // return null for it instead of building one.
        var dr = Row(("o1a", 0), ("r0rtA", 0));
        Assert.Null(EObj.GetNewObjFromDataRow(dr, "o1"));
        Assert.Null(dr.GetNewRelFromDataRow("r0"));
    }
}
