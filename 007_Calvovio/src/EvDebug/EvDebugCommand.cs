using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calvovio.EvDebug
{
    /// <summary>
    /// The debug console: named commands that take the words of a command line, and a log of
    /// printed lines drawn in the top-left corner once EvDebugManager is initialised.
    /// </summary>
    public static class EvDebugCommand
    {
        #region Nested Types

        /// <summary>
        /// A console command; a_arguments[0] is the command's name.
        /// </summary>
        public delegate void CommandFunction(string[] a_arguments);

        /// <summary>
        /// A registered command and its help line.
        /// </summary>
        private class EvCommand
        {
            public CommandFunction m_function;
            public string m_help;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Lines kept in the log.
        /// </summary>
        private const int MAX_LOG_LINES = 20;

        #endregion

        #region Fields

        private static Dictionary<string, EvCommand> s_commands = new Dictionary<string, EvCommand>(StringComparer.OrdinalIgnoreCase);
        private static List<string> s_log = new List<string>();
        private static EvEngine s_engine;

        #endregion

        #region Methods

        public static void Initialize(EvEngine an_engine)
        {
            s_engine = an_engine;
        }

        /// <summary>
        /// Registers a command under a name; a command of the same name is replaced.
        /// </summary>
        public static void AddCommand(string a_name, CommandFunction a_function, string a_help)
        {
            EvCommand command = new EvCommand();
            command.m_function = a_function;
            command.m_help = a_help;
            s_commands[a_name] = command;
        }

        public static void DelCommand(string a_name)
        {
            s_commands.Remove(a_name);
        }

        /// <summary>
        /// Adds a line to the log (and the debug output).
        /// </summary>
        public static void Print(string a_text)
        {
            System.Diagnostics.Debug.WriteLine(a_text);
            s_log.Add(a_text);
            if (s_log.Count > MAX_LOG_LINES)
            {
                s_log.RemoveAt(0);
            }
        }

        public static void Update(GameTime a_game_time)
        {
        }

        public static void PreDraw(float a_width, float a_height)
        {
        }

        /// <summary>
        /// Draws the log with the debug manager's font.
        /// </summary>
        public static void Draw(float a_width, float a_height)
        {
            SpriteBatch sprite_batch = EvDebugManager.SpriteBatch;
            SpriteFont font = EvDebugManager.SpriteFont;
            if (sprite_batch == null || font == null || s_log.Count == 0)
            {
                return;
            }
            sprite_batch.Begin();
            Vector2 position = new Vector2(a_width * 0.05f, a_height * 0.05f);
            foreach (string line in s_log)
            {
                sprite_batch.DrawString(font, line, position, Color.White);
                position.Y += font.LineSpacing;
            }
            sprite_batch.End();
        }

        #endregion
    }
}
