using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Deletions;
using Xunit;

namespace Telbevex.Tests.Ado;

/// <summary>The delete walk's checks, which run before any row is removed.</summary>
public class DeleteWalkTests
{
    // Follows Team_User links only, and refuses any followed child.
    private class Walk : DeleteHelperBase
    {
        public override bool TypeCheck(ObjTypes a) => true;
        protected override bool PermissionCheck() => true;
        protected override DeleteHelperBase GetNewDeleteHelper(Tier1 t1) => new Walk { t1 = t1 };
        protected override bool FollowChildRelation(Rel rel) => rel.rtA == RelTypes.Team_User;
        protected override void Delete_TestImmediateChildren(DbConn db) => Delete_TestImmediateChildren_ShouldHaveNoChildren();
        protected override void Delete_TestSpecialConditions(DbConn db) { }
    }

    private static Walk Child(RelTypes rt) => new Walk { t1 = new Tier1 { o1 = new User { id = 7 }, rel0 = new Rel { id = 9, rtA = rt } } };

    [Fact]
    public void A_followed_child_stops_the_delete_before_anything_is_removed()
    {
        var root = new Walk { t1 = new Tier1 { o1 = new Team { id = 1, D = "Crew" } } };
        root.children = new() { Child(RelTypes.Team_ActivityInstance), Child(RelTypes.Team_User) };
        // The connection has no settings: reaching the database would fail differently.
        var ex = Assert.Throws<Exception>(() => root.Delete(new DbConn(DbConnInfo.Category.ActivityExchange)));
        Assert.Equal("Crew has children that need to be deleted manually.", ex.Message);
    }
}
