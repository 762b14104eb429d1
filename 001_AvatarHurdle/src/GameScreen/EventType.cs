/*
 * Numbers the events from 1 to 8, with 0 for no event and 9 marking the end.
 */
namespace AvatarHurdle.GameScreen
{
    enum EventType
    {
        NO_EVENT = 0,
        DASH_100 = 1,
        DASH_200 = 2,
        DASH_400 = 3,
        LONG_JUMP = 4,
        HIGH_JUMP = 5,
        TRIPLE_JUMP = 6,
        HURDLE_110 = 7,
        HURDLE_400 = 8,
        LAST_ELEMENT = 9,
    }
}
