/*
 * Lists the five animation kinds an avatar can play: run, jump, kick, punch and faint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRun
{
    #region AnimationType enum
    public enum AnimationType { Run, Jump, Kick, Punch, Faint }
    #endregion
}
