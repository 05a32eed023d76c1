using Telbevex.Base;
using Xunit;

namespace Telbevex.Tests.Base;

/// <summary>ae:// and web deep links: parsing both forms, building them, and what is refused.</summary>
public class AELinkTests
{
    [Fact]
    public void Parses_both_forms_and_builds_them_back()
    {
        Assert.True(AELink.TryParse("ae://12/345/1", out var native));
        Assert.Equal((12, 345, AELink.Contexts.ActivityDetails), (native.proj_id, native.id, native.context));
        Assert.True(native.IsActivity);

        var web = new AELink("HTTPS://links.example/m/12/345/3/pump%20a%2Fb?utm=x#frag");
        Assert.Equal(AELink.Contexts.Search, web.context);
        Assert.Equal("pump a/b", web.stringparam);
        // The param is escaped on the way out, so it parses back whole.
        Assert.Equal("ae://12/345/3/pump%20a%2Fb", web.ToUrl());
        Assert.Equal("pump a/b", new AELink(web.ToWebUrl()).stringparam);

        Assert.Equal("https://links.example/m/7/99/1", AELink.ForActivity(7, 99));
        Assert.Equal("ae://7/99/1", AELink.ToNativeUrl(AELink.ForActivity(7, 99)));
        Assert.Equal("https://links.example/m/7/99/1", AELink.ToWebUrl("ae://7/99/1"));
    }

    [Fact]
    public void Dashboard_and_object_links_are_told_apart()
    {
        var dash = new AELink(AELink.ForDashboard(7));
        Assert.Equal(AELink.Contexts.Dashboard, dash.context);
        Assert.False(dash.IsActivity);
        Assert.False(dash.IsObject);

        // A missing context is Unspecified: the object window.
        Assert.True(new AELink("ae://7/42").IsObject);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("   ")]
    [InlineData("http://links.example/m/1/2/1")]
    [InlineData("ae://12")]
    [InlineData("ae://-1/2/1")]
    [InlineData("ae://1/x/1")]
    [InlineData("ae://1/2/-3")]
    public void Refuses_what_is_not_a_link(string url)
    {
        Assert.False(AELink.TryParse(url, out _));
        Assert.Throws<FormatException>(() => new AELink(url));
        // Conversions hand unparsable input back unchanged.
        Assert.Equal(url, AELink.ToWebUrl(url));
    }
}
