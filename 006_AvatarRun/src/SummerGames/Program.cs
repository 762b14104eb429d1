#region Using Statements
#endregion

namespace SummerGames
{
	/// <summary>
	/// The main class.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// The game is disposed when Run returns, including when Run exits with an exception.
			using (SummerGames game = new SummerGames())
			{
				game.Run();
			}
		}
	}
}
