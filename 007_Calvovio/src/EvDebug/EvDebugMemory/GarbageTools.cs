/*
 * Declares an empty class in the debug memory namespace. It has no fields or methods, so it holds
 * no state and does nothing.
 */
using Calvovio.EvGraphics;
using static Calvovio.EvGraphics.EvFontManager;
using Calvovio.EvInput;

using Calvovio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvDebug.EvDebugMemory
{
    public class GarbageTools
    {

    }
}
