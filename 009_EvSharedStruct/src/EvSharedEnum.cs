namespace EvSharedStruct
{
    /// <summary>
    /// Shared enum between proj...
    /// </summary>
    public class EvSharedEnum
    {
        /// <summary>
        /// Axis picked by the editor gizmo; WIDTH_AXE edits road width, NO_AXE means nothing is
        /// selected.
        /// </summary>
        public enum EvEditorAxe
        {
            X_AXE,
            Y_AXE,
            Z_AXE,
            WIDTH_AXE,
            NO_AXE,

            // Names the engine's editable objects use for the same axes.
            X = X_AXE,
            Y = Y_AXE,
            Z = Z_AXE,
            EvAxeX = X_AXE,
            EvAxeY = Y_AXE,
            EvAxeZ = Z_AXE
        }
    }
}
