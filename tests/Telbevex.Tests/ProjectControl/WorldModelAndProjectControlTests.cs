using System.Text.RegularExpressions;
using Telbevex.Base.Business;
using Xunit;

namespace Telbevex.Tests.ProjectControl;

/// <summary>The 3D model page against the feed that answers it, and the attribute library's folder
/// tree as the desktop's Configure Project screens drive it.</summary>
public class WorldModelAndProjectControlTests
{
    private static string ModelPage([System.Runtime.CompilerServices.CallerFilePath] string here = "")
    {
        // The page ships in the desktop's sources (Model3D/web/model.html); found from this file.
        var dir = new DirectoryInfo(Path.GetDirectoryName(here)!);
        while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "012_TelbevexDesktop"))) dir = dir.Parent;
        Assert.NotNull(dir);
        return File.ReadAllText(Path.Combine(dir!.FullName, "012_TelbevexDesktop", "src", "Model3D", "web", "model.html"));
    }

    [Fact]
    public void Model_page_asks_only_for_what_the_feed_serves_and_paints_with_its_theme_names()
    {
        string page = ModelPage();

        // Every data request the page makes routes to a feed kind, never to NotFound.
        var asked = Regex.Matches(page, "get\\(\"(/[^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
        Assert.Contains("/models", asked);
        Assert.Contains(asked, a => a.StartsWith("/overlay?"));
        Assert.Equal(ModelFeedRouteKind.Models, ModelFeedRules.Route("GET", ModelFeedRules.DataOrigin + "/models").Kind);
        var overlay = ModelFeedRules.Route("GET", ModelFeedRules.DataOrigin + asked.Single(a => a.StartsWith("/overlay?")) + "7");
        Assert.Equal((ModelFeedRouteKind.Overlay, 7), (overlay.Kind, overlay.BlobFileObjId));
        Assert.Contains(ModelFeedRules.DataOrigin + "/theme.css", page);
        Assert.Equal(ModelFeedRouteKind.Theme, ModelFeedRules.Route("GET", ModelFeedRules.DataOrigin + "/theme.css").Kind);

        // Each colour the page reads is one the feed's stylesheet writes, and each state class it
        // colours is one the feed normalises to.
        foreach (Match m in Regex.Matches(page, "var\\((--ae-[a-z-]+)"))
            Assert.Contains(ModelFeedRules.ThemeTokens, t => t.CssName == m.Groups[1].Value);
        foreach (var state in new[] { ModelFeedRules.StateNone, ModelFeedRules.StateNotStarted, ModelFeedRules.StateInProgress, ModelFeedRules.StateDone })
            Assert.Contains("." + state + " {", page);
    }

    [Fact]
    public void Attribute_folder_tree_keeps_the_loaded_placement_and_moves_on_a_refile()
    {
        // AttributeFolders.cs: loading places each rel without replacing; filing an item
        // (a move or a new folder) places it with replace.
        var tree = new AttributeFolderTree(1);
        tree.AddFolder(10, "Pumps");
        tree.AddFolder(20, "Valves");
        tree.Place(10, 1, 1, relId: 501, replace: false);
        tree.Place(5, 10, 1, relId: 900, replace: false);
        tree.Place(5, 20, 3, relId: 901, replace: false);

        Assert.Equal(10, tree.FolderOf(5));
        Assert.Equal("Pumps", tree.PathOf(5));

        tree.Place(5, 20, tree.NextSeq(20), 0, replace: true);
        Assert.Equal(20, tree.FolderOf(5));
        Assert.Equal(900, tree.Placements[5].RelId);
        Assert.Equal(1, tree.Placements[5].Seq);

        tree.Unfile(5);
        Assert.Equal(0, tree.FolderOf(5));
    }
}
