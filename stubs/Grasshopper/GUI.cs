// Stand-in for the Grasshopper host: the editor window, its canvas and the Instances a plug-in
// reads, holding only what RatsNest and its example call.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_DocumentEditor DocumentEditor { get; set; }
        public static GH_Canvas ActiveCanvas { get; set; }
    }
}

namespace Grasshopper.GUI
{
    /// <summary>The editor window: a menu strip over the canvas.</summary>
    public class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor(GH_Document document)
        {
            Text = "Grasshopper";
            ClientSize = new Size(1000, 700);
            Canvas = new GH_Canvas { Document = document, Dock = DockStyle.Fill };
            // The menu strip here holds only a File menu. The real editor's menu bar carries
            // Grasshopper's full set of menus, so an added RatsNest menu sits among far fewer
            // items here.
            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("File"));
            Controls.Add(Canvas);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public GH_Canvas Canvas { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>Draws each object's bounds and nickname and the wires; a click toggles selection.</summary>
    public class GH_Canvas : Control
    {
        public GH_Canvas()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(210, 210, 210);
        }

        public GH_Document Document { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Document == null)
                return;
            var g = e.Graphics;
            foreach (var obj in Document.Objects)
            {
                var inputs = obj is GH_Component c ? c.Params.Input : obj is IGH_Param p ? new[] { p }.ToList() : null;
                foreach (var source in inputs?.SelectMany(i => i.Sources) ?? Enumerable.Empty<IGH_Param>())
                {
                    RectangleF from = source.Attributes.GetTopLevel.Bounds, to = obj.Attributes.Bounds;
                    g.DrawLine(Pens.Black, from.Right, from.Top + from.Height / 2, to.Left, to.Top + to.Height / 2);
                }
            }
            foreach (var obj in Document.Objects)
            {
                var b = obj.Attributes.Bounds;
                g.FillRectangle(obj.Attributes.Selected ? Brushes.LightGreen : Brushes.WhiteSmoke, b);
                g.DrawRectangle(obj.Attributes.Selected ? Pens.DarkGreen : Pens.DimGray, b.X, b.Y, b.Width, b.Height);
                g.DrawString(obj.NickName, Font, Brushes.Black, b);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var hit = Document?.Objects.LastOrDefault(o => o.Attributes.Bounds.Contains(e.Location));
            if (hit != null)
            {
                hit.Attributes.Selected = !hit.Attributes.Selected;
                Invalidate();
            }
        }
    }
}
