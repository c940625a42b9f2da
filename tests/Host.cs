/*
 * Runs what the host does before a user reaches the plug-in, on the test thread, and undoes it
 * afterwards. The constructor builds an editor over a document and publishes it through Instances,
 * because the plug-in finds the canvas there. It then calls PriorityLoad and pumps messages until
 * the RatsNest menu shows. Static helpers place and wire objects before a Host is made, and
 * Dispose clears Instances so no later test sees a closed editor.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace RatsNest.Tests;

/// <summary>
/// Does the host's part on the calling thread: an editor window over a document, set as the active
/// canvas, and the plug-in loaded through PriorityLoad until its menu is there.
/// </summary>
public sealed class Host : IDisposable
{
    public GH_Document Document { get; } = new GH_Document();
    public GH_DocumentEditor Editor { get; }
    public CustomMenuPlugin Plugin { get; } = new CustomMenuPlugin();

    public Host(params GH_DocumentObject[] objects)
    {
        Document.Objects.AddRange(objects);
        Editor = new GH_DocumentEditor(Document);
        // Reading Handle creates the native window without showing it. WinForms needs that handle
        // before anything can be invoked on the form or posted to it.
        _ = Editor.Handle;
        Instances.DocumentEditor = Editor;
        Instances.ActiveCanvas = Editor.Canvas;
        Plugin.PriorityLoad();
        // The menu need not exist when PriorityLoad returns. This pumps for up to five seconds,
        // and if the menu never appears the constructor still returns, leaving the test's own
        // assertions to fail.
        Pump(5000, () => RatsNestMenus().Any());
    }

    /// <summary>
    /// All top-level items titled RatsNest are returned, not just the first, so tests can check
    /// there is exactly one.
    /// </summary>
    public ToolStripMenuItem[] RatsNestMenus() => Editor.Controls.OfType<MenuStrip>().First()
        .Items.OfType<ToolStripMenuItem>().Where(i => i.Text == "RatsNest").ToArray();

    /// <summary>
    /// Single throws if there is no RatsNest menu or more than one, or if the item is missing or
    /// duplicated.
    /// </summary>
    public void Click(string item) =>
        RatsNestMenus().Single().DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();

    public static void Pump(int milliseconds, Func<bool> done = null)
    {
        var clock = Stopwatch.StartNew();
        // A null done never ends the loop early, so Pump(2500) processes messages for the full 2.5
        // seconds.
        while (done?.Invoke() != true && clock.ElapsedMilliseconds < milliseconds)
            Application.DoEvents();
    }

    public static T Place<T>(T obj, float x, float y, bool selected = false) where T : GH_DocumentObject
    {
        obj.Attributes.Pivot = new PointF(x, y);
        // Without ExpireLayout, Bounds would stay at the old pivot.
        obj.Attributes.ExpireLayout();
        obj.Attributes.Selected = selected;
        return obj;
    }

    public static RectangleF Union(params GH_DocumentObject[] objects) =>
        objects.Select(o => o.Attributes.Bounds).Aggregate(RectangleF.Union);

    public static void Wire(GH_DocumentObject source, int output, GH_DocumentObject target, int input)
    {
        // Components are wired through the indexed output or input. A free param such as a slider
        // or panel is wired itself, and the index is ignored.
        IGH_Param from = source is GH_Component s ? s.Params.Output[output] : (IGH_Param)source;
        IGH_Param to = target is GH_Component t ? t.Params.Input[input] : (IGH_Param)target;
        to.Sources.Add(from);
    }

    public void Dispose()
    {
        Editor.Dispose();
        Instances.DocumentEditor = null;
        Instances.ActiveCanvas = null;
    }
}
