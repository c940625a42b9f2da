// The host's part: what Grasshopper does before a user reaches the RatsNest menu. A document with
// two wired groups in a muddle, the editor window over it, and the plug-in loaded as the host
// loads it, with the Eto platform the host supplies.
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using RatsNest;

static class Program
{
    [STAThread]
    static void Main()
    {
        var doc = new GH_Document();
        T Add<T>(T obj, float x, float y) where T : GH_DocumentObject
        {
            obj.Attributes.Pivot = new PointF(x, y);
            obj.Attributes.ExpireLayout();
            doc.Objects.Add(obj);
            return obj;
        }

        // First group: a slider and a panel feeding components, wired into a third panel.
        var slider = Add(new GH_Param_NumberSlider("Count"), 520, 420);
        var note = Add(new GH_Panel("Note"), 60, 360);
        var divide = Add(new GH_Component("Divide", 2, 2), 700, 120);
        var move = Add(new GH_Component("Move", 2, 1), 200, 120);
        var result = Add(new GH_Panel("Result"), 380, 250);
        divide.Params.Input[0].Sources.Add(slider);
        divide.Params.Input[1].Sources.Add(note);
        move.Params.Input[0].Sources.Add(divide.Params.Output[0]);
        move.Params.Input[1].Sources.Add(divide.Params.Output[1]);
        result.Sources.Add(move.Params.Output[0]);

        // Second group: one component feeding two.
        var circle = Add(new GH_Component("Circle", 1, 2), 820, 560);
        var area = Add(new GH_Component("Area", 1, 1), 150, 560);
        var extrude = Add(new GH_Component("Extrude", 2, 1), 560, 620);
        area.Params.Input[0].Sources.Add(circle.Params.Output[0]);
        extrude.Params.Input[0].Sources.Add(circle.Params.Output[1]);

        var editor = new GH_DocumentEditor(doc);
        Instances.DocumentEditor = editor;
        Instances.ActiveCanvas = editor.Canvas;

        var info = new RatsNestInfo();
        Console.WriteLine($"Loaded {info.Name} {info.AssemblyVersion} by {info.AuthorName} ({info.Id})");
        editor.Icon = Icon.FromHandle(info.Icon.GetHicon());
        new CustomMenuPlugin().PriorityLoad();

        // The host supplies the Eto platform that the Preferences dialog runs on.
        new Eto.Forms.Application(new Eto.WinForms.WinFormsPlatform());

        Application.Run(editor);
    }
}
