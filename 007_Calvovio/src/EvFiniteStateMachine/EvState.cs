using Microsoft.Xna.Framework;

namespace Calvovio.EvFiniteStateMachine
{
    /// <summary>
    /// A state of an EvFSM: the FSM calls the begin hook when it enters the state, the state
    /// update every frame while it is current, and the end hook when it leaves it.
    /// An interface, because EvStateTemplate declares these methods without override.
    /// </summary>
    public interface EvState
    {
        #region Methods

        /// <summary>
        /// Runs once when the FSM switches into this state.
        /// </summary>
        void ExecuteBeginState();

        /// <summary>
        /// Runs every frame while this state is current.
        /// </summary>
        void ExecuteState(GameTime a_game_time);

        /// <summary>
        /// Runs once when the FSM leaves this state.
        /// </summary>
        void ExecuteEndState();

        #endregion
    }
}
