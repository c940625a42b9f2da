// Stand-in for the Grasshopper host: the kernel types a plug-in is handed at run time, holding
// only the members that RatsNest and its example call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }

    /// <summary>Loaded by the host before anything else in a plug-in assembly.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>What the host reads to list a plug-in library.</summary>
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
        public abstract string AssemblyVersion { get; }
    }

    /// <summary>
    /// Where an object sits on the canvas. A centre pivot is the middle of the bounds, a top-left
    /// pivot their corner; the bounds follow the pivot once ExpireLayout runs. Attributes with a
    /// parent (a component's params) sit inside the parent's bounds.
    /// </summary>
    public class GH_Attributes
    {
        private readonly GH_Attributes _parent;
        private readonly SizeF _size;
        private readonly bool _topLeftPivot;

        public GH_Attributes(GH_DocumentObject owner, SizeF size, bool topLeftPivot, GH_Attributes parent = null)
        {
            DocObject = owner;
            _size = size;
            _topLeftPivot = topLeftPivot;
            _parent = parent;
            ExpireLayout();
        }

        public GH_DocumentObject DocObject { get; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; private set; }
        public bool Selected { get; set; }
        public GH_Attributes GetTopLevel => _parent?.GetTopLevel ?? this;

        public void ExpireLayout()
        {
            Bounds = _parent != null ? _parent.Bounds
                : _topLeftPivot ? new RectangleF(Pivot, _size)
                : new RectangleF(Pivot.X - _size.Width / 2, Pivot.Y - _size.Height / 2, _size.Width, _size.Height);
        }
    }

    public abstract class GH_DocumentObject
    {
        public string NickName { get; set; }
        public GH_Attributes Attributes { get; protected set; }
    }

    public interface IGH_Param
    {
        IList<IGH_Param> Sources { get; }
        GH_Attributes Attributes { get; }
    }

    /// <summary>A parameter: free on the canvas, or an input or output inside a component.</summary>
    public class GH_Param : GH_DocumentObject, IGH_Param
    {
        public GH_Param(string nickName, GH_Attributes parent = null) : this(nickName, new SizeF(50, 24), false, parent) { }

        protected GH_Param(string nickName, SizeF size, bool topLeftPivot, GH_Attributes parent)
        {
            NickName = nickName;
            Attributes = new GH_Attributes(this, size, topLeftPivot, parent);
        }

        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    /// <summary>A component with centre pivot; its height grows with its inputs and outputs.</summary>
    public class GH_Component : GH_DocumentObject
    {
        public GH_Component(string nickName, int inputs, int outputs)
        {
            NickName = nickName;
            Attributes = new GH_Attributes(this, new SizeF(80, 20 * Math.Max(1, Math.Max(inputs, outputs)) + 10), false);
            for (int i = 0; i < inputs; i++)
                Params.Input.Add(new GH_Param("I" + i, Attributes));
            for (int i = 0; i < outputs; i++)
                Params.Output.Add(new GH_Param("O" + i, Attributes));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
    }

    public class GH_Document
    {
        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();

        public List<GH_DocumentObject> SelectedObjects() => Objects.Where(o => o.Attributes.Selected).ToList();
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A number slider: a param with a top-left pivot.</summary>
    public class GH_Param_NumberSlider : GH_Param
    {
        public GH_Param_NumberSlider(string nickName) : base(nickName, new SizeF(150, 20), true, null) { }
    }

    /// <summary>A panel: a param with a top-left pivot.</summary>
    public class GH_Panel : GH_Param
    {
        public GH_Panel(string nickName) : base(nickName, new SizeF(100, 60), true, null) { }
    }
}
