namespace AvatarHurdle
{
#if WINDOWS || XBOX
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			using (AvatarHurdle game = new AvatarHurdle())
			{
				game.Run();
			}
		}
	}
#endif
}
