/*
 * Static mouse state whose getters always return false, zero or Point.Zero, whose setters discard
 * their value, and whose Update returns at once without reading its arguments. Only GameEngine
 * keeps what it is given, in a field nothing here reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calvovio.EvInput
{
	internal class EvMouse
	{
		private static EvEngine m_game_engine = null;

		public static bool LeftButtonPressed { get { return false; } }


		public static bool LeftButtonJustPressed { get { return false; } }
		public static bool LeftButtonJustReleased {get { return false; } }

		public static bool MiddleButtonJustPressed {get { return false; } }

		public static bool RightButtonJustPressed { get { return false; } }

		public static Point MousePos { get { return Point.Zero; } set { } }

		public static Point RelativeMove 	{	get { return Point.Zero; }	}

		internal static EvEngine GameEngine { set { m_game_engine = value; } }

		public static bool RightButtonPressed { get { return false; } }

		public static float Sensitivity { set {  } }

		public static bool MiddleButtonPressed { get { return false; } }

		public static int RelativeWheelMove { get { return 0; } }


		private const float MOUSE_LATENCE_ACTIVATION = 1.0f;

		internal static void Update( bool an_active_app, GameTime a_game_time )
		{
			return;
		}
	}
}
