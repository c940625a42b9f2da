namespace RatsNest
{
    /// <summary>
    /// Represents the pivot type for positioning an object
    /// </summary>
    public enum PivotType
    {
        /// <summary>
        /// Center pivot (default for components and most elements)
        /// </summary>
        Center,
        
        /// <summary>
        /// Top-left pivot (for number sliders and panels)
        /// </summary>
        TopLeft
    }
}
