using Microsoft.Xna.Framework.Graphics;

namespace AvatarRun
{
    #region MeshTexture class
    /// <summary>
    /// A model mesh kept with the texture read from its built-in effect, since the shared effect
    /// that replaces that effect carries none.
    /// </summary>
    public class MeshTexture
    {
        /// <summary>
        /// The mesh drawn with the shared effect.
        /// </summary>
        public ModelMesh mesh;

        /// <summary>
        /// The texture bound to slot 0 before the mesh is drawn.
        /// </summary>
        public Texture2D texture;
    }
    #endregion
}
