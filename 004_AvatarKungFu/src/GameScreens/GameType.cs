/*
 * Declares the game-type values for the game screens: NO_EVENT is fixed at zero and GAME follows
 * it with the value one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvSound;
using AvatarKungFu.Games.GameObjects;

namespace AvatarKungFu.GameScreens
{
    enum GameType
    {
        NO_EVENT = 0,
        GAME,
    }

}
