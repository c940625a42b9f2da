/*
 * Graph building blocks: a node wraps a document object and adds a layout position, a moveable
 * flag and a pivot type, and an edge links two nodes through port indices. Node equality and
 * hashing are based on the wrapped document object. As a result, two wrappers around the same
 * object count as one in hash-based collections, and so do edges built on them.
 */
using Grasshopper.Kernel;

namespace RatsNest;

public class RatsNestNode
{
    public GH_DocumentObject DocObject { get; }
    public string NickName => DocObject?.NickName ?? "(null)";
    /// <summary>
    /// When the object or its attributes are null, the size falls back to 60×40.
    /// </summary>
    public double GetWidth() => DocObject?.Attributes?.Bounds.Width ?? 60;   // fallback width
    public double GetHeight() => DocObject?.Attributes?.Bounds.Height ?? 40; // fallback height
    /// <summary>
    /// Layout coordinates. OrganizeComponents copies them into the object's pivot.
    /// </summary>
    public double X { get; set; }
    public double Y { get; set; }
    /// <summary>
    /// Nodes set to false are skipped when positions are applied.
    /// </summary>
    public bool IsMoveable { get; set; } = true;

    // Pivot information for proper grouping
    public PivotType PivotType { get; set; } = PivotType.Center;

    public RatsNestNode(GH_DocumentObject docObject, bool isMoveable = true, PivotType pivotType = PivotType.Center)
    {
        DocObject = docObject;
        IsMoveable = isMoveable;
        PivotType = pivotType;
    }

    public override string ToString() => NickName;

    public override int GetHashCode()
    {
        // A null DocObject hashes to 0, which matches Equals, where two null objects compare as
        // equal.
        return DocObject?.GetHashCode() ?? 0;
    }

    public override bool Equals(object obj)
    {
        return obj is RatsNestNode node && Equals(DocObject, node.DocObject);
    }
}

public class RatsNestEdge
{
    public RatsNestNode Source { get; }
    public RatsNestNode Target { get; }
    public int SourcePortIndex { get; }
    public int TargetPortIndex { get; }

    public RatsNestEdge(RatsNestNode source, RatsNestNode target, int sourcePortIndex = 0, int targetPortIndex = 0)
    {
        Source = source;
        Target = target;
        SourcePortIndex = sourcePortIndex;
        TargetPortIndex = targetPortIndex;
    }

    /// <summary>
    /// Edges are equal only when both nodes and both port indices match, so two wires between the
    /// same pair of components on different ports stay distinct.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is RatsNestEdge edge &&
               Equals(Source, edge.Source) &&
               Equals(Target, edge.Target) &&
               SourcePortIndex == edge.SourcePortIndex &&
               TargetPortIndex == edge.TargetPortIndex;
    }

    public override int GetHashCode()
    {
        // Combines the four fields by multiplying by 23 and adding each one in turn, starting from
        // 17.
        int hash = 17;
        hash = hash * 23 + (Source?.GetHashCode() ?? 0);
        hash = hash * 23 + (Target?.GetHashCode() ?? 0);
        hash = hash * 23 + SourcePortIndex.GetHashCode();
        hash = hash * 23 + TargetPortIndex.GetHashCode();
        return hash;
    }
}
