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
            NO_AXE
        }
    }
}
