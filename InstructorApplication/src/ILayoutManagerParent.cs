using System.Collections.Generic;

namespace InstructorApplication;

/// <summary>
/// Implemented by the owner of the layout manager, which supplies the panes and the user layouts.
/// </summary>
interface ILayoutManagerParent {
    /// <summary>
    /// Panes Collection
    /// </summary>
    IEnumerable<PaneBase> Panes { get; }

    /// <summary>
    /// Update User Layouts
    /// </summary>
    void UpdateUserLayouts();

    /// <summary>
    /// Get Layout Categories
    /// </summary>
    /// <returns>Layout Categories</returns>
    string[] GetLayoutCategories();
}
