using Microsoft.Xna.Framework;

namespace Calvovio.EvGraphics
{
    /// <summary>
    /// A component that an EvManager draws once per split-screen view.
    /// </summary>
    public interface IEvDrawableComponent
    {
        #region Properties

        /// <summary>
        /// Bounds used for culling against a split camera's frustum.
        /// </summary>
        BoundingSphere BoundingSphere { get; }

        /// <summary>
        /// The component's world matrix.
        /// </summary>
        Matrix World { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Draws the component for the view of the given split-screen index.
        /// </summary>
        void Draw(GameTime a_game_time, int a_split_screen_index);

        #endregion
    }
}
