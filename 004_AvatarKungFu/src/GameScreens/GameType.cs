using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio;
using Calvovio.EvCollision;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvShaders;
using Calvovio.EvSound;
using Calvovio.EvTextureAnimation;
using Calvovio.EvTrace;
using Calvovio.ZEngine.Animation;
using AvatarKungFu.Core;
using AvatarKungFu.GameStats;
using AvatarKungFu.Games.GameObjects;
using Calvovio.EvScripting;

namespace AvatarKungFu.GameScreens
{
    /// <summary>
    /// GAME follows NO_EVENT, so its value is 1.
    /// </summary>
    enum GameType
    {
        /// <summary>
        /// Explicit zero, which is also the default value of an uninitialised GameType.
        /// </summary>
        NO_EVENT = 0,
        GAME,
    }

}
