namespace RatsNest;

using Grasshopper;
using System;
using System.Linq;

/// <summary>
/// Helper functions for RatsNest operations
/// </summary>
internal static class RatsNestFunctions
{
    /// <summary>
    /// Scramble the components by randomly repositioning them
    /// </summary>
    /// <param name="graph">The component graph</param>
    /// <param name="preferences">User preferences for spacing</param>
    public static void ScrambleComponents(RatsNestGraph graph, Preferences preferences)
    {
        // Capture original bounds
        graph.CaptureOriginalBounds();

        // If we don't have original bounds, we can't scramble
        if (!graph.HasOriginalBounds)
        {
            // Without captured bounds there is no area to scatter into, so the canvas is left
            // unchanged.
            return;
        }

        // Create random number generator
        var random = new Random();

        // Get nodes that can be moved
        var moveableNodes = graph.Nodes.Where(n => n.IsMoveable).ToList();

        // Calculate scrambled positions within the original bounds
        var leftBoundary = graph.OriginalBoundsLeft;
        // Positions are drawn uniformly between these bounds; with left 0 and right 400, a draw of
        // 0.25 gives X = 100.
        var rightBoundary = graph.OriginalBoundsRight;
        var topBoundary = graph.OriginalBoundsTop;
        var bottomBoundary = graph.OriginalBoundsBottom;

        foreach (var node in moveableNodes)
        {
            var docObj = node.DocObject;
            if (docObj == null)
                continue;

            // Generate random position within bounds
            var scrambledX = leftBoundary + random.NextDouble() * (rightBoundary - leftBoundary);
            // The preferences argument is not used; scrambling ignores spacing.
            var scrambledY = topBoundary + random.NextDouble() * (bottomBoundary - topBoundary);

            // Update the component's pivot point
            var newPivot = new System.Drawing.PointF((float)scrambledX, (float)scrambledY);
            // Moving the pivot moves the whole component. ExpireLayout makes its bounds recompute
            // on the next draw.
            docObj.Attributes.Pivot = newPivot;
            docObj.Attributes.ExpireLayout();
        }

        // Invalidate the canvas to refresh the display
        Instances.ActiveCanvas?.Invalidate();
    }

    /// <summary>
    /// Scramble all components in the canvas
    /// </summary>
    /// <param name="preferences">User preferences for spacing</param>
    public static void ScrambleAllComponents(Preferences preferences)
    {
        // Passing false builds the graph from every component rather than only the selection.
        var graph = RatsNestUtils.GetComponentGraph(false);
        ScrambleComponents(graph, preferences);
    }

    /// <summary>
    /// Scramble selected components in the canvas
    /// </summary>
    /// <param name="preferences">User preferences for spacing</param>
    public static void ScrambleSelectedComponents(Preferences preferences)
    {
        var graph = RatsNestUtils.GetComponentGraph(true);
        ScrambleComponents(graph, preferences);
    }

    /// <summary>
    /// Organize components in a clean layout
    /// </summary>
    /// <param name="graph">The component graph</param>
    /// <param name="preferences">User preferences for spacing</param>
    public static void OrganizeComponents(RatsNestGraph graph, Preferences preferences)
    {
        // First capture the original bounds so we can respect them
        graph.CaptureOriginalBounds();

        // Compute the layout with user preferences
        graph.ComputeLayout(preferences.HorizontalSpacing, preferences.VerticalSpacing);

        // Apply the computed layout to the components
        var moveableNodes = graph.Nodes.Where(n => n.IsMoveable).ToList();
        foreach (var node in moveableNodes)
        {
            var docObj = node.DocObject;
            if (docObj == null)
                continue;

            // Update the component's pivot point
            var newPivot = new System.Drawing.PointF((float)node.X, (float)node.Y);
            // Node X and Y come from ComputeLayout above, so they must be computed before this
            // loop runs. They are narrowed to float for the canvas PointF.
            docObj.Attributes.Pivot = newPivot;
            docObj.Attributes.ExpireLayout();
        }

        // Invalidate the canvas to refresh the display
        Instances.ActiveCanvas?.Invalidate();
    }

    /// <summary>
    /// Organize all components in the canvas
    /// </summary>
    /// <param name="preferences">User preferences for spacing</param>
    public static void OrganizeAllComponents(Preferences preferences)
    {
        var graph = RatsNestUtils.GetComponentGraph(false);
        OrganizeComponents(graph, preferences);
    }

    /// <summary>
    /// Organize selected components in the canvas
    /// </summary>
    /// <param name="preferences">User preferences for spacing</param>
    public static void OrganizeSelectedComponents(Preferences preferences)
    {
        var graph = RatsNestUtils.GetComponentGraph(true);
        OrganizeComponents(graph, preferences);
    }
}
