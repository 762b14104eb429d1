using Microsoft.Xna.Framework;

namespace Calvovio.EvFiniteStateMachine
{
    /// <summary>
    /// An object owning an EvFSMTemplate: it receives the update of the FSM's initial state.
    /// </summary>
    public interface IEvFSMObject
    {
        #region Methods

        /// <summary>
        /// Called every frame while the owner's FSM is in its initial state.
        /// </summary>
        void StateInitial(GameTime a_game_time);

        #endregion
    }
}
