/*
 * Holds a directed graph of canvas nodes and lays it out left to right in layers, writing new X
 * and Y values onto the moveable nodes. ComputeLayout rejects cyclic graphs and pins fixed nodes
 * at their canvas corner. It then splits the nodes into components, treating edges as connections
 * in either direction. Each component is copied into a temporary graph, which assigns longest-path
 * layers, orders each layer by the barycenter of its predecessors' port offsets, and stacks the
 * nodes into columns. With one component the layout is centred on the bounds saved by
 * CaptureOriginalBounds, so that call must come before ComputeLayout for centring to happen. With
 * several components, each is centred on its own former centre, and later components are pushed
 * right past earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace RatsNest
{
    public class RatsNestGraph
    {
        /// <summary>
        /// Node list in insertion order. AddNode keeps out any node equal to one already present,
        /// and every traversal, component and layer walks nodes in this order.
        /// </summary>
        private readonly List<RatsNestNode> _nodes;
        /// <summary>
        /// Directed edges from source to target, each carrying port indices. Every neighbour query
        /// scans this whole list, so each lookup costs time linear in the edge count.
        /// </summary>
        private readonly List<RatsNestEdge> _edges;

        // Original bounds properties for reorganization centering
        public double OriginalBoundsLeft { get; private set; }
        public double OriginalBoundsTop { get; private set; }
        public double OriginalBoundsRight { get; private set; }
        public double OriginalBoundsBottom { get; private set; }
        /// <summary>
        /// Centre of the captured rectangle. AssignFinalPositions moves the laid-out nodes so their
        /// own centre lands here. Example: left 100 and right 500 give 300.
        /// </summary>
        public double OriginalBoundsCenterX => (OriginalBoundsLeft + OriginalBoundsRight) / 2.0;
        public double OriginalBoundsCenterY => (OriginalBoundsTop + OriginalBoundsBottom) / 2.0;
        /// <summary>
        /// False until CaptureOriginalBounds finds at least one moveable node with canvas bounds.
        /// While it is false, AssignFinalPositions leaves the layout at its raw, origin-based
        /// coordinates.
        /// </summary>
        public bool HasOriginalBounds { get; private set; }

        /// <summary>
        /// Read-only wrapper over the live list: callers see later additions but can add nodes only
        /// through AddNode.
        /// </summary>
        public IReadOnlyList<RatsNestNode> Nodes => _nodes.AsReadOnly();
        public IReadOnlyList<RatsNestEdge> Edges => _edges.AsReadOnly();

        public RatsNestGraph()
        {
            _nodes = new List<RatsNestNode>();
            _edges = new List<RatsNestEdge>();
        }

        public void AddNode(RatsNestNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            // A node equal to one already present is ignored rather than duplicated, so callers
            // may add the same node repeatedly.
            if (_nodes.Contains(node))
                return;

            _nodes.Add(node);
        }

        /// <summary>
        /// Connects port 0 of source to port 0 of target. On a multi-port node,
        /// CalculatePortPosition places port 0 at the top.
        /// </summary>
        public void AddEdge(RatsNestNode source, RatsNestNode target)
        {
            AddEdge(source, target, 0, 0); // Default ports
        }

        public void AddEdge(RatsNestNode source, RatsNestNode target, int sourcePortIndex, int targetPortIndex)
        {
            if (source == null || target == null)
                throw new ArgumentNullException();
            // Both endpoints must already have been added with AddNode; layering and component
            // detection only start from nodes in the node list.
            if (!_nodes.Contains(source) || !_nodes.Contains(target))
                throw new ArgumentException("Source or target node not in graph.");

            var edge = new RatsNestEdge(source, target, sourcePortIndex, targetPortIndex);
            // An edge equal to an existing one is dropped, so the same connection is not counted
            // twice when barycenters are averaged.
            if (_edges.Contains(edge))
                return;

            _edges.Add(edge);
        }

        /// <summary>
        /// Grasshopper components report their real output count, which can be zero. Standalone
        /// parameters and any other object count as one port.
        /// </summary>
        public int GetOutputPortCount(RatsNestNode node)
        {
            if (node.DocObject is GH_Component component)
            {
                return component.Params.Output.Count;
            }
            else if (node.DocObject is IGH_Param)
            {
                // Parameters are treated as having a single output.
                return 1;
            }
            return 1; // Default to one port
        }

        public int GetInputPortCount(RatsNestNode node)
        {
            if (node.DocObject is GH_Component component)
            {
                return component.Params.Input.Count;
            }
            else if (node.DocObject is IGH_Param)
            {
                // Parameters are treated as having a single input.
                return 1;
            }
            return 1; // Default to one port
        }
        /// <summary>
        /// Returns the vertical offset of a port from the node's centre; negative values mean above
        /// the centre. Ports are spread evenly over the middle 80% of the node's height. Example:
        /// height 100 with three ports gives usable height 80, spacing 40, and offsets -40, 0 and
        /// 40.
        /// </summary>
        public double CalculatePortPosition(RatsNestNode node, int portIndex, bool isOutput)
        {
            double nodeHeight = node.GetHeight();

            // Get total number of ports
            int portCount = isOutput ? GetOutputPortCount(node) : GetInputPortCount(node);

            // Zero or one port sits at the centre. This guard also keeps the spacing below from
            // dividing by zero.
            if (portCount <= 1)
                return 0; // Center the single port

            // PulseView-style port spacing: allocate vertical space proportionally
            // Reserve 10% margin at top and bottom
            double marginPercent = 0.1;
            double usableHeight = nodeHeight * (1.0 - 2 * marginPercent);
            double portSpacing = usableHeight / (portCount - 1);

            // Offset relative to the node's vertical center
            return -nodeHeight/2 + nodeHeight * marginPercent + portIndex * portSpacing;
        }
        /// <summary>
        /// Collects nodes with no outgoing edge. An isolated node counts as both a leaf and a root.
        /// </summary>
        public List<RatsNestNode> GetLeaves()
        {
            var leaves = new List<RatsNestNode>();
            foreach (var node in _nodes)
            {
                if (!_edges.Exists(e => e.Source == node))
                {
                    leaves.Add(node);
                }
            }
            return leaves;
        }

        /// <summary>
        /// Collects nodes with no incoming edge; these are exactly the nodes AssignNodesToLayers
        /// puts in layer 0.
        /// </summary>
        public List<RatsNestNode> GetRoots()
        {
            var roots = new List<RatsNestNode>();
            foreach (var node in _nodes)
            {
                if (!_edges.Exists(e => e.Target == node))
                {
                    roots.Add(node);
                }
            }
            return roots;
        }

        /// <summary>
        /// Starts a depth-first search from every node not yet visited, so parts unreachable from
        /// earlier starts are still checked. Returns false at the first cycle found.
        /// </summary>
        public bool IsAcyclic()
        {
            var visited = new HashSet<RatsNestNode>();
            var recStack = new HashSet<RatsNestNode>();

            foreach (var node in _nodes)
            {
                if (!visited.Contains(node))
                {
                    if (!IsAcyclicUtil(node, visited, recStack))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// visited marks every node already explored, while recStack holds only the nodes on the
        /// current recursion path. Reaching a neighbour that is still on that path means a back
        /// edge, and so a cycle such as A→B→A.
        /// </summary>
        private bool IsAcyclicUtil(RatsNestNode node, HashSet<RatsNestNode> visited, HashSet<RatsNestNode> recStack)
        {
            visited.Add(node);
            recStack.Add(node);

            foreach (var edge in _edges.FindAll(e => e.Source == node))
            {
                RatsNestNode neighbor = edge.Target;
                if (!visited.Contains(neighbor))
                {
                    if (!IsAcyclicUtil(neighbor, visited, recStack))
                        return false;
                }
                else if (recStack.Contains(neighbor))
                {
                    return false;
                }
            }

            // Removing the node on the way out lets a later path reach it again without counting
            // as a cycle. Example: in the diamond A→B→D, A→C→D, D is reached twice.
            recStack.Remove(node);
            return true;
        }

        /// <summary>
        /// Returns one entry per incoming edge, so a source connected through two edges appears
        /// twice.
        /// </summary>
        public List<RatsNestNode> GetPredecessors(RatsNestNode node)
        {
            return _edges.Where(e => e.Target == node).Select(e => e.Source).ToList();
        }

        public List<RatsNestNode> GetSuccessors(RatsNestNode node)
        {
            return _edges.Where(e => e.Source == node).Select(e => e.Target).ToList();
        }

        public List<RatsNestEdge> GetIncomingEdges(RatsNestNode node)
        {
            return _edges.Where(e => e.Target == node).ToList();
        }

        public List<RatsNestEdge> GetOutgoingEdges(RatsNestNode node)
        {
            return _edges.Where(e => e.Source == node).ToList();
        }

        // Main compute layout method
        public void ComputeLayout(double horizontalSpacing = 100, double verticalSpacing = 50)
        {
            // An empty graph is left untouched. Otherwise Max over the layer distances would have
            // no values to work on.
            if (_nodes.Count == 0)
                return;

            // Check for cycles first
            if (!IsAcyclic())
                throw new InvalidOperationException("Graph contains cycles.");

            // Store fixed node positions first so they serve as anchors
            StoreFixedNodePositions();

            // Detect connected subgraphs
            var subgraphs = DetectSubgraphs();

            // Components are found by ignoring edge direction. An isolated node therefore forms
            // its own one-node component and sends the graph down the multi-component path.
            if (subgraphs.Count == 1)
            {
                // Single graph
                ProcessSingleGraph(subgraphs[0], horizontalSpacing, verticalSpacing);
            }
            else
            {
                // Multiple subgraphs - process each separately and avoid overlaps
                ProcessMultipleSubgraphs(subgraphs, horizontalSpacing, verticalSpacing);
            }
        }

        /// <summary>
        /// Lays out the whole graph through a copy. The captured bounds are copied across because
        /// AssignFinalPositions reads them from the instance it runs on, and a freshly created
        /// graph has none.
        /// </summary>
        private void ProcessSingleGraph(List<RatsNestNode> nodes, double horizontalSpacing, double verticalSpacing)
        {
            // Create temporary graph with selected nodes only
            var subgraph = CreateSubgraph(nodes);
            // The copy centres on the bounds captured for this graph.
            (subgraph.OriginalBoundsLeft, subgraph.OriginalBoundsTop, subgraph.OriginalBoundsRight, subgraph.OriginalBoundsBottom, subgraph.HasOriginalBounds) =
                (OriginalBoundsLeft, OriginalBoundsTop, OriginalBoundsRight, OriginalBoundsBottom, HasOriginalBounds);

            // Apply layout
            var layers = subgraph.AssignNodesToLayers();
            // The order matters: layers must exist before ordering, and ordering must finish
            // before positions are stacked, because stacking follows list order.
            subgraph.OrderNodesWithinLayers(layers);
            subgraph.AssignFinalPositions(layers, horizontalSpacing, verticalSpacing);

            // Copy positions back to original nodes
            CopyPositionsFromSubgraph(subgraph);
        }

        /// <summary>
        /// Lays out each component on its own without the captured bounds, so AssignFinalPositions
        /// skips its centring. Instead, each component is centred on the midpoint of its moveable
        /// nodes' canvas bounds, and then overlaps between components are pushed apart.
        /// </summary>
        private void ProcessMultipleSubgraphs(List<List<RatsNestNode>> subgraphs, double horizontalSpacing, double verticalSpacing)
        {
            var subgraphResults = new List<(RatsNestGraph graph, double originalCenterX, double originalCenterY)>();

            // Calculate original centers for each subgraph
            for (int i = 0; i < subgraphs.Count; i++)
            {
                var nodes = subgraphs[i];
                var subgraph = CreateSubgraph(nodes);
                // Taken from the canvas bounds of the component's moveable nodes; it is (0, 0)
                // when none of them has bounds.
                var originalCenter = CalculateSubgraphOriginalCenter(nodes);

                // Apply layout independently
                var layers = subgraph.AssignNodesToLayers();
                subgraph.OrderNodesWithinLayers(layers);
                subgraph.AssignFinalPositions(layers, horizontalSpacing, verticalSpacing);

                // Take original net effect and center it on original nets location
                CenterSubgraphOnOriginalLocation(subgraph, originalCenter.centerX, originalCenter.centerY);


                subgraphResults.Add((subgraph, originalCenter.centerX, originalCenter.centerY));
            }

            // Resolve overlaps between subgraphs
            ResolveSubgraphOverlaps(subgraphResults, horizontalSpacing);

            // Copy final positions back to original nodes
            foreach (var (graph, _, _) in subgraphResults)
            {
                // Copying happens only after all overlap shifts, so each node ends with its final
                // shifted position.
                CopyPositionsFromSubgraph(graph);
            }
        }

        // Store positions of fixed nodes so they remain anchored during layout
        private void StoreFixedNodePositions()
        {
            // Fixed nodes take their canvas top-left corner as X and Y, so they stay in place
            // while the moveable nodes are laid out around them.
            foreach (var node in _nodes.Where(n => !n.IsMoveable))
            {
                // The null test catches a missing DocObject or Attributes. Such fixed nodes keep
                // whatever X and Y they already had.
                if (node.DocObject?.Attributes?.Bounds != null)
                {
                    var bounds = node.DocObject.Attributes.Bounds;
                    node.X = bounds.Left;
                    node.Y = bounds.Top;
                }
            }
        }

        // --- Layering & Ordering Helpers (PulseView-style) ---

        private List<List<RatsNestNode>> AssignNodesToLayers()
        {
            // Every node starts at distance 0, so roots, which DetermineDistances never raises,
            // still get a layer.
            var distances = new Dictionary<RatsNestNode, int>();
            foreach (var node in _nodes)
                distances[node] = 0;

            var visited = new HashSet<RatsNestNode>();
            foreach (var node in _nodes)
            {
                DetermineDistances(node, visited, distances);
            }

            // The layer count is the longest path length plus one. Example: edges A→B, B→C and A→C
            // put A, B and C in layers 0, 1 and 2. C lands in layer 2 because of its longest
            // route, not its direct edge.
            int maxDistance = distances.Values.Max();
            var layers = new List<List<RatsNestNode>>();

            for (int i = 0; i <= maxDistance; i++)
                layers.Add(new List<RatsNestNode>());

            foreach (var kvp in distances)
                layers[kvp.Value].Add(kvp.Key);

            return layers;
        }

        /// <summary>
        /// Computes the longest path from any root to the node by recursing into predecessors and
        /// storing results in distances. It relies on ComputeLayout having rejected cycles. A node
        /// is marked visited before its own distance is known, so on a cycle the early return would
        /// hand back an unfinished value.
        /// </summary>
        private int DetermineDistances(RatsNestNode node, HashSet<RatsNestNode> visited, Dictionary<RatsNestNode, int> distances)
        {
            if (visited.Contains(node))
                return distances[node];
            visited.Add(node);

            int distance = 0;
            var predecessors = GetPredecessors(node);
            foreach (var pred in predecessors)
            {
                int predDist = DetermineDistances(pred, visited, distances);
                distance = Math.Max(distance, predDist + 1);
            }
            distances[node] = distance;
            return distance;
        }

        /// <summary>
        /// Sweeps layers left to right, reordering each one by its predecessors' positions in the
        /// previous, already ordered layer. The order chosen for one layer therefore feeds the
        /// next, and layer 0 keeps its original order.
        /// </summary>
        private void OrderNodesWithinLayers(List<List<RatsNestNode>> layers)
        {
            // Simple barycenter heuristic based on predecessor positions
            for (int i = 1; i < layers.Count; i++)
            {
                var currentLayer = layers[i];
                var prevLayer = layers[i - 1];

                // Calculate barycenter for each node based on predecessor layer
                var nodePositions = new List<(RatsNestNode node, double barycenter)>();

                foreach (var node in currentLayer)
                {
                    double barycenter = CalculatePortAwareBarycenter(node, prevLayer);
                    nodePositions.Add((node, barycenter));
                }

                // Sort by barycenter (lower values = higher in layer)
                nodePositions.Sort((a, b) => a.barycenter.CompareTo(b.barycenter));

                // Update layer order
                layers[i] = nodePositions.Select(p => p.node).ToList();
            }
        }

        /// <summary>
        /// Averages a score over incoming edges whose source lies in the immediately previous
        /// layer. Each score is the source's index in that layer plus its port offset divided by
        /// 100. Example: a source at index 2 whose output port sits 40 above centre scores 2 - 0.4
        /// = 1.6, so nodes fed from upper ports sort first. Edges from layers further back are
        /// ignored.
        /// </summary>
        private double CalculatePortAwareBarycenter(RatsNestNode node, List<RatsNestNode> previousLayer)
        {
            var incomingEdges = GetIncomingEdges(node);
            // Nodes without inputs score 0 and so sort toward the top.
            if (incomingEdges.Count == 0)
                return 0;

            double totalWeight = 0;
            double weightedSum = 0;

            foreach (var edge in incomingEdges)
            {
                int sourceIndex = previousLayer.IndexOf(edge.Source);
                if (sourceIndex >= 0)
                {
                    // Use source port position to influence node ordering
                    double sourcePortPosition = CalculatePortPosition(edge.Source, edge.SourcePortIndex, true);
                    // Every edge weighs the same, so the result is a plain mean.
                    double portWeight = 1.0; // Base weight for connection

                    // Scale the port offset down so it mainly separates nodes fed by the same source
                    double normalizedPortPos = sourceIndex + (sourcePortPosition / 100.0);

                    weightedSum += normalizedPortPos * portWeight;
                    totalWeight += portWeight;
                }
            }

            // Also returns 0 when every source lies further back than the previous layer, which
            // ties such a node with nodes that have no inputs.
            return totalWeight > 0 ? weightedSum / totalWeight : 0;
        }

        /// <summary>
        /// Places each layer as a column. X advances by the widest node in the layer plus
        /// horizontalSpacing, and moveable nodes are stacked downward from Y 0. Fixed nodes are not
        /// moved, but their width still sets the column width.
        /// </summary>
        private void AssignFinalPositions(List<List<RatsNestNode>> layers, double horizontalSpacing, double verticalSpacing)
        {
            // Only nodes placed here are later measured and shifted, so fixed nodes never move
            // during centring.
            var movedNodes = new List<RatsNestNode>();
            double currentX = 0;

            for (int l = 0; l < layers.Count; l++)
            {
                var layer = layers[l];

                // Filter moveable nodes (will be repositioned)
                var moveableNodes = layer.Where(n => n.IsMoveable).ToList();

                // Each column restarts at the top. Example: heights 20 and 30 with vertical
                // spacing 50 put the nodes at Y 0 and 70.
                double currentY = 0;
                for (int i = 0; i < moveableNodes.Count; i++)
                {
                    var node = moveableNodes[i];
                    node.X = currentX;
                    node.Y = currentY;

                    // Apply pivot adjustment so position represents the connection point between edges
                    if (node.PivotType == PivotType.Center)
                    {
                        // With a centre pivot, X and Y hold the node's middle rather than its
                        // top-left corner, so the bounds step below subtracts half sizes back out.
                        node.X += node.GetWidth() / 2.0;
                        node.Y += node.GetHeight() / 2.0;
                    }

                    movedNodes.Add(node);

                    // Add vertical spacing between nodes, but not after the last one
                    if (i < moveableNodes.Count - 1)
                    {
                        currentY += node.GetHeight() + verticalSpacing;
                    }
                }

                // No advance after the last column, since nothing follows it.
                if (l < layers.Count - 1)
                {
                    double maxWidth = 0;
                    if (layer.Count > 0)
                    {
                        maxWidth = layer.Max(n => n.GetWidth());
                    }
                    // Example: a widest node of 120 with spacing 100 moves the next column 220 to
                    // the right.
                    currentX += maxWidth + horizontalSpacing;
                }
            }

            // Center the moved nodes around the original bounds center
            // This ensures fixed nodes serve as the stable reference point
            if (HasOriginalBounds && movedNodes.Count > 0)
            {
                // Calculate current bounds of all moved nodes
                double minX = double.MaxValue, maxX = double.MinValue;
                double minY = double.MaxValue, maxY = double.MinValue;

                // Rebuilds each node's rectangle from X and Y according to its pivot, so both
                // pivot types are measured by their true edges.
                foreach (var node in movedNodes)
                {
                    double nodeLeft, nodeRight, nodeTop, nodeBottom;

                    if (node.PivotType == PivotType.Center)
                    {
                        nodeLeft = node.X - node.GetWidth() / 2.0;
                        nodeRight = node.X + node.GetWidth() / 2.0;
                        nodeTop = node.Y - node.GetHeight() / 2.0;
                        nodeBottom = node.Y + node.GetHeight() / 2.0;
                    }
                    else // Left pivot (default)
                    {
                        nodeLeft = node.X;
                        nodeRight = node.X + node.GetWidth();
                        nodeTop = node.Y;
                        nodeBottom = node.Y + node.GetHeight();
                    }

                    minX = Math.Min(minX, nodeLeft);
                    maxX = Math.Max(maxX, nodeRight);
                    minY = Math.Min(minY, nodeTop);
                    maxY = Math.Max(maxY, nodeBottom);
                }

                // Calculate current bounds center
                double currentCenterX = (minX + maxX) / 2.0;
                double currentCenterY = (minY + maxY) / 2.0;

                // Calculate offset needed to center moved nodes around original bounds
                double offsetX = OriginalBoundsCenterX - currentCenterX;
                // Example: moved nodes spanning X 0 to 300 and Y 0 to 100 have centre (150, 50).
                // An original centre of (500, 200) then shifts every moved node by (350, 150).
                double offsetY = OriginalBoundsCenterY - currentCenterY;

                // Apply offset to all moved nodes
                foreach (var node in movedNodes)
                {
                    node.X += offsetX;
                    node.Y += offsetY;
                }
            }
        }

        // --- Bounding box & centering ---
        /// <summary>
        /// Capture the bounding box of moveable nodes from the canvas (before reorganization)
        /// This preserves the original spatial configuration to maintain centering
        /// </summary>
        public void CaptureOriginalBounds()
        {
            // Only capture bounds from moveable nodes (fixed nodes won't be moved)
            var moveableNodes = _nodes.Where(n => n.IsMoveable).ToList();

            // With no moveable nodes there is nothing to centre, so the flag is cleared and any
            // earlier bounds are ignored.
            if (moveableNodes.Count == 0)
            {
                HasOriginalBounds = false;
                return;
            }

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var node in moveableNodes)
            {
                // Get actual bounds from canvas
                if (node.DocObject?.Attributes?.Bounds != null)
                {
                    // Left and top come from the canvas rectangle, while width and height come
                    // from the node itself. Both pivot branches below treat the canvas rectangle's
                    // Left and Top as the corner.
                    var bounds = node.DocObject.Attributes.Bounds;

                    // Calculate node bounds based on pivot type
                    double nodeLeft, nodeRight, nodeTop, nodeBottom;

                    if (node.PivotType == PivotType.Center)
                    {
                        nodeLeft = bounds.Left;
                        nodeTop = bounds.Top;
                        nodeRight = bounds.Left + node.GetWidth();
                        nodeBottom = bounds.Top + node.GetHeight();
                    }
                    else
                    {
                        nodeLeft = bounds.Left;
                        nodeTop = bounds.Top;
                        nodeRight = bounds.Left + node.GetWidth();
                        nodeBottom = bounds.Top + node.GetHeight();
                    }

                    minX = Math.Min(minX, nodeLeft);
                    minY = Math.Min(minY, nodeTop);
                    maxX = Math.Max(maxX, nodeRight);
                    maxY = Math.Max(maxY, nodeBottom);
                }
            }

            // Nodes without canvas bounds were skipped, so if none had any, the sentinels are
            // untouched and no bounds are recorded.
            if (minX != double.MaxValue && minY != double.MaxValue &&
                maxX != double.MinValue && maxY != double.MinValue)
            {
                OriginalBoundsLeft = minX;
                OriginalBoundsTop = minY;
                OriginalBoundsRight = maxX;
                OriginalBoundsBottom = maxY;
                HasOriginalBounds = true;
            }
            else
            {
                HasOriginalBounds = false;
            }
        }

        // --- Subgraph Detection Methods ---

        /// <summary>
        /// Detect connected subgraphs using depth-first search
        /// </summary>
        private List<List<RatsNestNode>> DetectSubgraphs()
        {
            // Components come out in the order of their first node in the node list, and each node
            // appears in exactly one component.
            var subgraphs = new List<List<RatsNestNode>>();
            var visited = new HashSet<RatsNestNode>();

            foreach (var node in _nodes)
            {
                if (!visited.Contains(node))
                {
                    // Found a new connected component
                    var subgraph = new List<RatsNestNode>();
                    DepthFirstSearch(node, visited, subgraph);
                    subgraphs.Add(subgraph);
                }
            }

            return subgraphs;
        }

        /// <summary>
        /// Perform depth-first search to find all connected nodes
        /// </summary>
        private void DepthFirstSearch(RatsNestNode startNode, HashSet<RatsNestNode> visited, List<RatsNestNode> currentSubgraph)
        {
            // Recursively visits neighbours through edges in either direction. A neighbour is
            // claimed only if it is unvisited when its edge is reached, so each node joins once
            // even when several edges lead to it. Recursion depth can reach the component size.
            visited.Add(startNode);
            currentSubgraph.Add(startNode);

            // Find all connected nodes (both directions)
            foreach (var edge in _edges)
            {
                RatsNestNode connectedNode = null;

                // Check source -> target
                if (edge.Source == startNode && !visited.Contains(edge.Target))
                {
                    connectedNode = edge.Target;
                }
                // Check target <- source
                else if (edge.Target == startNode && !visited.Contains(edge.Source))
                {
                    connectedNode = edge.Source;
                }

                if (connectedNode != null)
                {
                    DepthFirstSearch(connectedNode, visited, currentSubgraph);
                }
            }
        }

        /// <summary>
        /// Create a temporary graph containing only the specified nodes and their edges
        /// </summary>
        private RatsNestGraph CreateSubgraph(List<RatsNestNode> nodes)
        {
            // The new graph holds the nodes passed in, not copies, so laying it out sets X and Y
            // on those nodes.
            var subgraph = new RatsNestGraph();
            var nodeSet = new HashSet<RatsNestNode>(nodes);

            // Add all nodes
            foreach (var node in nodes)
            {
                subgraph.AddNode(node);
            }

            // Add edges that connect nodes within the subgraph
            foreach (var edge in _edges)
            {
                // Only edges with both ends inside the set are kept. Edges leaving the set are
                // dropped, which never applies to components from DetectSubgraphs.
                if (nodeSet.Contains(edge.Source) && nodeSet.Contains(edge.Target))
                {
                    subgraph.AddEdge(edge.Source, edge.Target, edge.SourcePortIndex, edge.TargetPortIndex);
                }
            }

            return subgraph;
        }

        /// <summary>
        /// Calculate the original center of a subgraph based on moveable node bounds
        /// </summary>
        private (double centerX, double centerY) CalculateSubgraphOriginalCenter(List<RatsNestNode> nodes)
        {
            // Measures the canvas bounds of moveable nodes only, matching CaptureOriginalBounds,
            // and returns the middle of that rectangle.
            var moveableNodes = nodes.Where(n => n.IsMoveable).ToList();
            if (moveableNodes.Count == 0)
                return (0, 0);

            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;

            foreach (var node in moveableNodes)
            {
                if (node.DocObject?.Attributes?.Bounds != null)
                {
                    var bounds = node.DocObject.Attributes.Bounds;

                    double nodeLeft, nodeRight, nodeTop, nodeBottom;

                    if (node.PivotType == PivotType.Center)
                    {
                        nodeLeft = bounds.Left;
                        nodeTop = bounds.Top;
                        nodeRight = bounds.Left + node.GetWidth();
                        nodeBottom = bounds.Top + node.GetHeight();
                    }
                    else
                    {
                        nodeLeft = bounds.Left;
                        nodeTop = bounds.Top;
                        nodeRight = bounds.Left + node.GetWidth();
                        nodeBottom = bounds.Top + node.GetHeight();
                    }

                    minX = Math.Min(minX, nodeLeft);
                    maxX = Math.Max(maxX, nodeRight);
                    minY = Math.Min(minY, nodeTop);
                    maxY = Math.Max(maxY, nodeBottom);
                }
            }

            // (0, 0) also results when no moveable node had canvas bounds.
            if (minX == double.MaxValue || minY == double.MaxValue)
                return (0, 0);

            return ((minX + maxX) / 2.0, (minY + maxY) / 2.0);
        }

        /// <summary>
        /// Center a subgraph on its original location
        /// </summary>
        private void CenterSubgraphOnOriginalLocation(RatsNestGraph subgraph, double originalCenterX, double originalCenterY)
        {
            // Measures the laid-out positions rather than canvas bounds. It moves only the
            // moveable nodes, so that the centre of their combined rectangle lands on the given
            // point.
            var moveableNodes = subgraph.Nodes.Where(n => n.IsMoveable).ToList();
            if (moveableNodes.Count == 0)
                return;

            // Calculate current bounds of the subgraph
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;

            foreach (var node in moveableNodes)
            {
                double nodeLeft, nodeRight, nodeTop, nodeBottom;

                if (node.PivotType == PivotType.Center)
                {
                    nodeLeft = node.X - node.GetWidth() / 2.0;
                    nodeRight = node.X + node.GetWidth() / 2.0;
                    nodeTop = node.Y - node.GetHeight() / 2.0;
                    nodeBottom = node.Y + node.GetHeight() / 2.0;
                }
                else
                {
                    nodeLeft = node.X;
                    nodeRight = node.X + node.GetWidth();
                    nodeTop = node.Y;
                    nodeBottom = node.Y + node.GetHeight();
                }

                minX = Math.Min(minX, nodeLeft);
                maxX = Math.Max(maxX, nodeRight);
                minY = Math.Min(minY, nodeTop);
                maxY = Math.Max(maxY, nodeBottom);
            }

            double currentCenterX = (minX + maxX) / 2.0;
            double currentCenterY = (minY + maxY) / 2.0;

            // Calculate offset to center the subgraph
            double offsetX = originalCenterX - currentCenterX;
            double offsetY = originalCenterY - currentCenterY;

            // Apply offset to all nodes in the subgraph
            foreach (var node in moveableNodes)
            {
                node.X += offsetX;
                node.Y += offsetY;
            }
        }

        /// <summary>
        /// Resolve overlaps between subgraphs by repositioning them horizontally
        /// </summary>
        private void ResolveSubgraphOverlaps(List<(RatsNestGraph graph, double originalCenterX, double originalCenterY)> subgraphs, double spacing)
        {
            // Measures each laid-out component's moveable-node rectangle. Then, for each pair i <
            // j, it pushes component j right when the two rectangles, grown by spacing, touch or
            // overlap. Shifts are horizontal only.
            var subgraphBounds = new List<(double left, double top, double right, double bottom)>();

            // Calculate bounds for each subgraph
            foreach (var (graph, _, _) in subgraphs)
            {
                double minX = double.MaxValue, maxX = double.MinValue;
                double minY = double.MaxValue, maxY = double.MinValue;

                foreach (var node in graph.Nodes.Where(n => n.IsMoveable))
                {
                    double nodeLeft, nodeRight, nodeTop, nodeBottom;

                    if (node.PivotType == PivotType.Center)
                    {
                        nodeLeft = node.X - node.GetWidth() / 2.0;
                        nodeRight = node.X + node.GetWidth() / 2.0;
                        nodeTop = node.Y - node.GetHeight() / 2.0;
                        nodeBottom = node.Y + node.GetHeight() / 2.0;
                    }
                    else
                    {
                        nodeLeft = node.X;
                        nodeRight = node.X + node.GetWidth();
                        nodeTop = node.Y;
                        nodeBottom = node.Y + node.GetHeight();
                    }

                    minX = Math.Min(minX, nodeLeft);
                    maxX = Math.Max(maxX, nodeRight);
                    minY = Math.Min(minY, nodeTop);
                    maxY = Math.Max(maxY, nodeBottom);
                }

                subgraphBounds.Add((minX, minY, maxX, maxY));
            }

            // Check for overlaps and resolve them
            for (int i = 0; i < subgraphs.Count; i++)
            {
                // Pairs are checked in index order, with bounds updated after each shift. A
                // component moved by one pair is therefore tested in its new place against later
                // ones and can be pushed more than once.
                for (int j = i + 1; j < subgraphs.Count; j++)
                {
                    var bounds1 = subgraphBounds[i];
                    var bounds2 = subgraphBounds[j];

                    // Check if subgraphs overlap (with spacing buffer)
                    bool overlaps = !(bounds1.right + spacing < bounds2.left ||
                                     bounds2.right + spacing < bounds1.left ||
                                     bounds1.bottom + spacing < bounds2.top ||
                                     bounds2.bottom + spacing < bounds1.top);

                    // The shift places j's left edge at i's right edge plus twice the spacing.
                    // Example: i's right at 200, j's left at 150 and spacing 100 give a shift of
                    // 300 - 50 = 250, so j's left moves to 400.
                    if (overlaps)
                    {
                        // Move the second subgraph to the right to avoid overlap
                        double requiredShift = (bounds1.right + spacing) - (bounds2.left - spacing);

                        // Apply horizontal shift to all nodes in subgraph 2
                        foreach (var node in subgraphs[j].graph.Nodes.Where(n => n.IsMoveable))
                        {
                            node.X += requiredShift;
                        }

                        // Update bounds for future overlap checks
                        subgraphBounds[j] = (bounds2.left + requiredShift, bounds2.top,
                                           bounds2.right + requiredShift, bounds2.bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Copy calculated positions from subgraph back to original nodes
        /// </summary>
        private void CopyPositionsFromSubgraph(RatsNestGraph subgraph)
        {
            // Writes each subgraph node's X and Y onto the node in this graph that Equals it;
            // nodes with no match are skipped.
            foreach (var subgraphNode in subgraph.Nodes)
            {
                // Find matching node in original graph
                var originalNode = _nodes.FirstOrDefault(n => n.Equals(subgraphNode));
                if (originalNode != null)
                {
                    originalNode.X = subgraphNode.X;
                    originalNode.Y = subgraphNode.Y;
                }
            }
        }
    }
}
