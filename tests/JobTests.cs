/*
 * Drives the plug-in end to end through Host: its menu, the three layout commands, the graph
 * layout on its own, saved preferences and the preferences dialog. The static constructor points
 * the config folder at a fresh temporary directory before any test runs. That one preferences file
 * is shared by every test in the class, so tests that depend on spacing save their own values
 * first. Objects are placed and wired before the Host is built, because the Host adds them to its
 * document at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Eto.Forms;
using Grasshopper.Kernel.Special;
using Xunit;
using static RatsNest.Tests.Host;

namespace RatsNest.Tests;

public class JobTests
{
    // Preferences go to a temporary folder, never the user's own.
    private static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "ratsnest-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The tests rely on Preferences finding its folder from this variable; PreferencesFile mirrors
    /// the path they expect under it.
    /// </summary>
    static JobTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);

    private static string PreferencesFile => Path.Combine(ConfigFolder, "McNeel", "Rhinoceros", "RatsNest", "preferences.txt");

    [Fact]
    public void LoadingAddsOneRatsNestMenuWithItsFourCommands()
    {
        using var host = new Host();
        var menu = Assert.Single(host.RatsNestMenus());
        Assert.Equal(new[] { "Scramble", "Organize All", "Organize Selected", "Preferences" },
            menu.DropDownItems.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text));

        // A second load must not add a second menu, and the pause gives any queued work time to
        // run before counting.
        host.Plugin.PriorityLoad();
        Pump(2500);
        Assert.Single(host.RatsNestMenus());
    }

    [Fact]
    public void LibraryInfoNamesRatsNestWithA24PixelIcon()
    {
        var info = new RatsNestInfo();
        Assert.Equal("RatsNest", info.Name);
        Assert.Equal(new Size(24, 24), info.Icon.Size);
    }

    [Fact]
    public void OrganizeAllLaysOutLayersWithTheSavedSpacingAndKeepsGroupsApart()
    {
        new Preferences { HorizontalSpacing = 150, VerticalSpacing = 42 }.Save();
        var slider = Place(new GH_Param_NumberSlider("S"), 600, 400);
        var a = Place(new GH_Component("A", 1, 2), 100, 500);
        var b = Place(new GH_Component("B", 2, 1), 50, 50);
        var panel = Place(new GH_Panel("P"), 20, 300);
        var c = Place(new GH_Component("C", 1, 2), 700, 100);
        var d1 = Place(new GH_Component("D1", 1, 1), 300, 200);
        var d2 = Place(new GH_Component("D2", 1, 1), 400, 50);
        Wire(slider, 0, a, 0); Wire(a, 0, b, 0); Wire(a, 1, b, 1); Wire(b, 0, panel, 0);
        Wire(c, 0, d1, 0); Wire(c, 1, d2, 0);
        using var host = new Host(slider, a, b, panel, c, d1, d2);

        host.Click("Organize All");

        RectangleF Bounds(GH_DocumentObject o) => o.Attributes.Bounds;
        // The final argument is a precision of two decimal places, so float rounding in the layout
        // still passes.
        Assert.Equal(150, Bounds(a).Left - Bounds(slider).Right, 2);
        Assert.Equal(150, Bounds(b).Left - Bounds(a).Right, 2);
        Assert.Equal(150, Bounds(panel).Left - Bounds(b).Right, 2);
        Assert.Equal(150, Bounds(d1).Left - Bounds(c).Right, 2);
        // d1 and d2 both take input from c, so they share a layer and stand one above the other,
        // 42 apart.
        Assert.Equal(Bounds(d1).Left, Bounds(d2).Left);
        var (upper, lower) = Bounds(d1).Top < Bounds(d2).Top ? (d1, d2) : (d2, d1);
        Assert.Equal(42, Bounds(lower).Top - Bounds(upper).Bottom, 2);
        // Two unwired groups must be laid out so that their overall bounds do not meet.
        Assert.False(Union(slider, a, b, panel).IntersectsWith(Union(c, d1, d2)));
    }

    [Fact]
    public void OrganizeSelectedMovesOnlyTheSelectionAndKeepsItsCentre()
    {
        var slider = Place(new GH_Param_NumberSlider("S"), 40, 40);
        var a = Place(new GH_Component("A", 1, 1), 900, 600, selected: true);
        var b = Place(new GH_Component("B", 2, 1), 700, 650, selected: true);
        var panel = Place(new GH_Panel("P"), 300, 500);
        Wire(slider, 0, a, 0); Wire(a, 0, b, 0); Wire(slider, 0, b, 1); Wire(b, 0, panel, 0);
        using var host = new Host(slider, a, b, panel);
        var centre = Centre(Union(a, b));
        var fixedPivots = new[] { slider.Attributes.Pivot, panel.Attributes.Pivot };

        host.Click("Organize Selected");

        Assert.True(a.Attributes.Bounds.Right < b.Attributes.Bounds.Left);
        // The selection is moved as a block, so the centre of its combined bounds stays where it
        // was.
        Assert.Equal(centre.X, Centre(Union(a, b)).X, 2);
        Assert.Equal(centre.Y, Centre(Union(a, b)).Y, 2);
        Assert.Equal(fixedPivots, new[] { slider.Attributes.Pivot, panel.Attributes.Pivot });

        // With nothing selected, the command must leave every pivot untouched.
        a.Attributes.Selected = b.Attributes.Selected = false;
        var before = host.Document.Objects.Select(o => o.Attributes.Pivot).ToArray();
        host.Click("Organize Selected");
        Assert.Equal(before, host.Document.Objects.Select(o => o.Attributes.Pivot));
    }

    [Fact]
    public void ScrambleMovesTheSelectionWithinItsBoundsOnly()
    {
        var selection = new GH_DocumentObject[]
        {
            Place(new GH_Component("A", 1, 1), 200, 200, selected: true),
            Place(new GH_Panel("P"), 500, 260, selected: true),
            Place(new GH_Component("B", 1, 1), 320, 450, selected: true),
        };
        var other = Place(new GH_Component("C", 1, 1), 50, 50);
        using var host = new Host(selection.Append(other).ToArray());
        var area = Union(selection);

        host.Click("Scramble");

        // The test checks pivots, not whole bounds, against the area the selection covered before.
        Assert.All(selection, o => Assert.True(area.Contains(o.Attributes.Pivot)));
        Assert.Equal(new PointF(50, 50), other.Attributes.Pivot);

        foreach (var o in selection)
            o.Attributes.Selected = false;
        var before = host.Document.Objects.Select(o => o.Attributes.Pivot).ToArray();
        host.Click("Scramble");
        Assert.Equal(before, host.Document.Objects.Select(o => o.Attributes.Pivot));
    }

    [Fact]
    public void GraphLayoutPlacesLayersAndRefusesACycleBeforeWriting()
    {
        var graph = new RatsNestGraph();
        var (a, b, c) = (new RatsNestNode(new GH_Component("A", 1, 2)), new RatsNestNode(new GH_Component("B", 1, 1)), new RatsNestNode(new GH_Component("C", 1, 1)));
        graph.AddNode(a); graph.AddNode(b); graph.AddNode(c);
        graph.AddEdge(a, b, 0, 0);
        graph.AddEdge(a, c, 1, 0);
        Assert.Equal(new[] { a }, graph.GetRoots());
        Assert.Equal(new[] { b, c }, graph.GetLeaves());
        Assert.Equal(new[] { b, c }, graph.GetSuccessors(a));

        graph.ComputeLayout(100, 50);
        // B and C are both successors of A, so they share the next layer. Each layer starts one
        // width plus the 100 spacing to the right, and nodes in a layer are stacked with the 50
        // spacing.
        Assert.Equal(a.GetWidth() + 100, b.X - a.X);
        Assert.Equal(b.X, c.X);
        Assert.Equal(b.GetHeight() + 50, c.Y - b.Y);

        // c→a closes the cycle a→c→a. ComputeLayout must throw before it writes anything, which
        // the -1 markers on b prove.
        graph.AddEdge(c, a);
        b.X = b.Y = -1;
        Assert.Throws<InvalidOperationException>(() => graph.ComputeLayout());
        Assert.Equal((-1.0, -1.0), (b.X, b.Y));
    }

    [Fact]
    public void PreferencesRoundTripAndClampOnLoad()
    {
        new Preferences { HorizontalSpacing = 120.5, VerticalSpacing = 60 }.Save();
        var loaded = Preferences.Load();
        Assert.Equal((120.5, 60.0), (loaded.HorizontalSpacing, loaded.VerticalSpacing));

        new Preferences { HorizontalSpacing = 900, VerticalSpacing = 5 }.Save();
        loaded = Preferences.Load();
        // 900 is expected back as 500 and 5 as 20, so loading clamps each value into its range
        // rather than rejecting the file.
        Assert.Equal((500.0, 20.0), (loaded.HorizontalSpacing, loaded.VerticalSpacing));

        // An unparsable value, or one with a second '=', falls back to the defaults of 100 and 80.
        File.WriteAllLines(PreferencesFile, new[] { "HorizontalSpacing=abc", "VerticalSpacing=1=2" });
        loaded = Preferences.Load();
        Assert.Equal((100.0, 80.0), (loaded.HorizontalSpacing, loaded.VerticalSpacing));
    }

    [Fact]
    public void PreferencesDialogFollowsItsControlsPreviewsAndSavesOnlyOnOk()
    {
        // Eto allows one Application per process, so it is created only if no earlier test made
        // it.
        if (Eto.Forms.Application.Instance == null)
            new Eto.Forms.Application(new Eto.WinForms.WinFormsPlatform());
        // Saving defaults makes the dialog open at 100 and 80 whatever an earlier test left.
        new Preferences().Save();
        var source = Place(new GH_Component("A", 1, 1), 300, 300);
        var target = Place(new GH_Component("B", 1, 1), 100, 100);
        Wire(source, 0, target, 0);
        using var host = new Host(source, target);

        var dialog = new PreferencesDialog(Preferences.Load());
        var steppers = dialog.Children.OfType<NumericStepper>().ToArray();
        var sliders = dialog.Children.OfType<Slider>().ToArray();
        Assert.Equal(new[] { 100.0, 80.0 }, steppers.Select(s => s.Value));
        // The test expects 1500 to land on 200, so the link between slider and stepper maps or
        // limits the value rather than copying it.
        sliders[0].Value = 1500;
        Assert.Equal(200, steppers[0].Value);
        // Turning on the checkbox makes spacing changes lay out the open document at once. That is
        // why, after the stepper change, B sits 150 to the right of A though it started to its
        // left.
        dialog.Children.OfType<CheckBox>().Single().Checked = true;
        steppers[0].Value = 150;
        Assert.Equal(150, sliders[0].Value);
        Assert.Equal(150, target.Attributes.Bounds.Left - source.Attributes.Bounds.Right, 2);
        steppers[1].Value = 42;
        dialog.PositiveButtons.Single().PerformClick();
        var saved = Preferences.Load();
        Assert.Equal((150.0, 42.0), (saved.HorizontalSpacing, saved.VerticalSpacing));

        dialog = new PreferencesDialog(saved);
        dialog.Children.OfType<NumericStepper>().First().Value = 60;
        // Cancel must discard the 60, leaving the 150 that OK saved earlier.
        dialog.NegativeButtons.Single().PerformClick();
        Assert.Equal(150, Preferences.Load().HorizontalSpacing);
    }

    private static PointF Centre(RectangleF r) => new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
}
