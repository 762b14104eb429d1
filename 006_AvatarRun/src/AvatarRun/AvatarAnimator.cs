/*
 * Declares the avatar animation states, with None as the last value, and a handler delegate for
 * end-reached notifications that takes a sender and EventArgs.
 */
namespace AvatarRun
{
    #region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    #endregion

    #region AvatarAnimationEndReachedHandler delegate
    /// <summary>
    /// A delegate type for hooking up end reached notifications.
    /// </summary>
    public delegate void AvatarAnimationEndReachedHandler(
        object sender, EventArgs e);
    #endregion

    #region AvatarAnim enum
    public enum AvatarAnims
    {
        Run,
        Jump,
        FallDown,
        Freefall,
        Mugshot,
        Roll,
        None
    }
    #endregion
}
