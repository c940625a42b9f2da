using Grasshopper;
using Grasshopper.Kernel;
using QuikGraph;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RatsNest
{
    /// <summary>
    /// Each query reads the active canvas afresh; with no canvas or document open, every list
    /// returned is empty rather than null.
    /// </summary>
    internal static class RatsNestUtils
    {
        /// <summary>
        /// Gets all document objects in the active Grasshopper document.
        /// This includes components, parameters, sliders, panels, etc.
        /// </summary>
        /// <returns>A list of all GH_DocumentObject in the document.</returns>
        public static List<GH_DocumentObject> GetAllDocObjects()
        {
            List<GH_DocumentObject> allDocObjs = new List<GH_DocumentObject>();
            var doc = Instances.ActiveCanvas?.Document;
            if (doc != null)
            {
                foreach (var obj in doc.Objects)
                {
                    // A direct cast, unlike the as-cast in GetSelectedDocObjects, so an object in
                    // doc.Objects that is not a GH_DocumentObject throws here instead of being
                    // skipped.
                    var ghDocObj = (GH_DocumentObject)obj;
                    allDocObjs.Add(ghDocObj);
                }
            }
            return allDocObjs;
        }

        /// <summary>
        /// Gets all components (GH_Component) in the active document
        /// </summary>
        /// <returns>A list of all GH_Components in the document</returns>
        public static List<GH_Component> GetAllComponents()
        {
            List<GH_Component> allComponents = new List<GH_Component>();
            var doc = Instances.ActiveCanvas?.Document;
            if (doc != null)
            {
                foreach (var obj in doc.Objects)
                {
                    if (obj is GH_Component component)
                    {
                        allComponents.Add(component);
                    }
                }
            }
            return allComponents;
        }

        /// <summary>
        /// Gets all document objects that are not components in the active document
        /// </summary>
        /// <returns>A list of all non-component GH_DocumentObjects in the document</returns>
        public static List<GH_DocumentObject> GetNonComponents()
        {
            List<GH_DocumentObject> nonComponents = new List<GH_DocumentObject>();
            var doc = Instances.ActiveCanvas?.Document;
            if (doc != null)
            {
                foreach (var obj in doc.Objects)
                {
                    if (!(obj is GH_Component))
                    {
                        var docObj = (GH_DocumentObject)obj;
                        nonComponents.Add(docObj);
                    }
                }
            }
            return nonComponents;
        }

        /// <summary>
        /// Displays a debug window that shows all components and their connections in the component graph
        /// </summary>
        /// <param name="graph">The graph to visualize</param>
        public static void ShowGraphDebugWindow(AdjacencyGraph<GH_DocumentObject, Edge<GH_DocumentObject>> graph)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Graph Debug View:");

            // Lists each vertex once with its outgoing targets by nickname; duplicate nicknames
            // make lines look alike.
            foreach (var component in graph.Vertices)
            {
                sb.AppendLine($"Component: {component.NickName}");
                var outEdges = graph.OutEdges(component).ToList();

                if (outEdges.Count == 0)
                {
                    sb.AppendLine("  (no outgoing edges)");
                    continue;
                }

                foreach (var edge in outEdges)
                {
                    sb.AppendLine($"  -> {edge.Target.NickName}");
                }
            }

            MessageBox.Show(sb.ToString(), "Component Graph Debug");
        }

        /// <summary>
        /// Gets all doc objects in the doc and builds a graph of their data connections (edges) using GH_DocumentObject.
        /// Optionally can be limited to only selected items.
        /// </summary>
        /// <param name="selectedOnly">If true, only consider selected document objects. Otherwise, consider all.</param>
        /// <returns>A RatsNestGraph containing nodes (document objects) and their connections (edges).</returns>
        public static RatsNestGraph GetComponentGraph(bool selectedOnly = false)
        {
            var allDocObjs = GetAllDocObjects();
            // A HashSet is used so the per-object Contains check below stays constant time; it is
            // null when selectedOnly is false and is only read when selectedOnly is true.
            var selectedSet = selectedOnly ? GetSelectedDocObjects().ToHashSet() : null;

            var nodeLookup = new Dictionary<GH_DocumentObject, RatsNestNode>();
            var ratsNestGraph = new RatsNestGraph();

            // Create nodes
            foreach (var docObj in allDocObjs)
            {
                // Every document object becomes a node even when selectedOnly is true; unselected
                // ones are kept but flagged, so edges into or out of the selection are still
                // recorded.
                bool isSelected = !selectedOnly || selectedSet.Contains(docObj);
                var pivotType = DeterminePivotType(docObj);
                var node = new RatsNestNode(docObj, isSelected, pivotType);
                nodeLookup[docObj] = node;
                ratsNestGraph.AddNode(node);
            }

            // Create edges based on input/output parameter sources
            foreach (var docObj in allDocObjs)
            {
                var targetNode = nodeLookup[docObj];

                if (docObj is GH_Component comp)
                {
                    for (int inputIndex = 0; inputIndex < comp.Params.Input.Count; inputIndex++)
                    {
                        var inputParam = comp.Params.Input[inputIndex];
                        foreach (var srcParam in inputParam.Sources)
                        {
                            if (srcParam != null)
                            {
                                // Wires attach to parameters, which may be nested inside a
                                // component; the top-level attributes give the object that
                                // actually sits on the canvas.
                                var sourceDocObject = srcParam.Attributes?.GetTopLevel?.DocObject as GH_DocumentObject;
                                // Self-loops are dropped, so a component wired back into itself
                                // adds no edge, and sources missing from nodeLookup are skipped
                                // rather than throwing on the lookup.
                                if (sourceDocObject != null && sourceDocObject != docObj && nodeLookup.ContainsKey(sourceDocObject))
                                {
                                    var sourceNode = nodeLookup[sourceDocObject];
                                    int sourcePortIndex = GetSourcePortIndex(sourceDocObject, srcParam);
                                    // One edge is added per wire, so two wires between the same
                                    // pair of objects give two edges, each with its own port
                                    // indices.
                                    ratsNestGraph.AddEdge(sourceNode, targetNode, sourcePortIndex, inputIndex);
                                }
                            }
                        }
                    }
                }
                else if (docObj is IGH_Param param)
                {
                    foreach (var srcParam in param.Sources)
                    {
                        if (srcParam != null)
                        {
                            var sourceDocObject = srcParam.Attributes?.GetTopLevel?.DocObject as GH_DocumentObject;
                            if (sourceDocObject != null && sourceDocObject != docObj && nodeLookup.ContainsKey(sourceDocObject))
                            {
                                var sourceNode = nodeLookup[sourceDocObject];
                                int sourcePortIndex = GetSourcePortIndex(sourceDocObject, srcParam);
                                ratsNestGraph.AddEdge(sourceNode, targetNode, sourcePortIndex, 0);
                            }
                        }
                    }
                }
            }

            return ratsNestGraph;
        }

        /// <summary>
        /// Gets the index of the output parameter of the given parent object that matches or connects to srcParam.
        /// Returns 0 if none found, defaulting to the first output (for GH_Param).
        /// </summary>
        private static int GetSourcePortIndex(GH_DocumentObject parentObj, IGH_Param srcParam)
        {
            if (parentObj is GH_Component comp)
            {
                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    // Reference equality against the component's own outputs; the first match
                    // gives the index, so for the third output the result is 2.
                    if (comp.Params.Output[i] == srcParam)
                        return i;
                }
            }
            else if (parentObj is IGH_Param param)
            {
                if (param == srcParam)
                    return 0;
            }
            return 0;
        }

        /// <summary>
        /// Gets all document objects that are currently selected in the active document (not just components)
        /// </summary>
        /// <returns>A list of all selected GH_DocumentObjects in the document</returns>
        public static List<GH_DocumentObject> GetSelectedDocObjects()
        {
            List<GH_DocumentObject> selectedDocObjs = new List<GH_DocumentObject>();
            var doc = Instances.ActiveCanvas?.Document;
            if (doc != null)
            {
                foreach (var obj in doc.SelectedObjects())
                {
                    var docObj = obj as GH_DocumentObject;
                    if (docObj != null)
                    {
                        selectedDocObjs.Add(docObj);
                    }
                }
            }
            return selectedDocObjs;
        }

        /// <summary>
        /// Determines the appropriate pivot type for a document object based on its type
        /// </summary>
        /// <param name="docObject">The document object to evaluate</param>
        /// <returns>The appropriate PivotType for the object</returns>
        private static PivotType DeterminePivotType(GH_DocumentObject docObject)
        {
            // A null object gets the default Center pivot rather than throwing.
            if (docObject == null)
                return PivotType.Center;

            // Check type name instead of type directly to avoid assembly reference issues
            string typeName = docObject.GetType().Name;

            // Use TopLeft pivot for any/all number sliders and panels
            if (typeName == "GH_Param_NumberSlider" || typeName == "GH_Panel" || 
                typeName.Contains("Panel") || typeName.Contains("Slider"))
            {
                return PivotType.TopLeft;
            }

            // Use Center pivot for components and all other elements
            return PivotType.Center;
        }
    }
}
