using System.Runtime.CompilerServices;

// The tests drive the game's own screens and events (tests/AvatarHurdle.Tests).
[assembly: InternalsVisibleTo("AvatarHurdle.Tests")]
