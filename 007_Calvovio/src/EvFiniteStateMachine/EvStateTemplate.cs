#region #using directives

using System;
using Microsoft.Xna.Framework;

#endregion

namespace Calvovio.EvFiniteStateMachine
{
    /// <summary>
    /// $SI$
    /// </summary>
    public class EvStateTemplate<T> : EvState
    {
        /// <summary>
        /// The Instance methods are driven too. That works as the 'this' parameter.
        /// </summary>
        private T m_instance;

        /// <summary>
        /// Declares PFNSTATE is a delegate.
        /// </summary>
        public delegate void PFNSTATE();

        /// <summary>
        /// Declares a T Delegate taking a GameTime parameter.
        /// </summary>
        public delegate void PFNSTATET(GameTime a_GameTime);

        /// <summary>
        /// It's used to encapsulate a pointer to function.
        /// </summary>
        public EvStateTemplate<T>.PFNSTATE m_BeginState;

        /// <summary>
        /// It's used to encapsulate a pointer to function.
        /// </summary>
        public EvStateTemplate<T>.PFNSTATET m_State;

        /// <summary>
        /// It's used to encapsulate a pointer to function.
        /// </summary>
        public EvStateTemplate<T>.PFNSTATE m_EndState;

        /// <summary>
        /// It's used to hold the debug's name.
        /// </summary>
        public string m_debug_name;

        /// <summary>
        /// Default Constructor that Initializes all members.
        /// </summary>
        public EvStateTemplate() : base ()
        {
            // The delegates start null; the Execute methods must not be called before Set supplies
            // them.
            m_instance = default(T);
            m_BeginState = null;
            m_State = null;
            m_EndState = null;
        }

        /// <summary>
        /// It sets the template members.
        /// </summary>
        public void Set(T a_instance, PFNSTATE a_BeginState, PFNSTATET a_State, PFNSTATE a_EndState, string a_debug_name = null)
        {
            // The instance is stored but never read by the Execute methods; the callbacks must
            // capture any state they need.
            m_instance = a_instance;
            m_BeginState = a_BeginState;
            m_State = a_State;
            m_EndState = a_EndState;
            m_debug_name = a_debug_name;
        }

        /// <summary>
        /// Executes the BeginState member.
        /// </summary>
        public void ExecuteBeginState()
        {
            // Invokes the delegate directly; a null callback set through Set throws here.
            m_BeginState();
        }

        /// <summary>
        /// Executes the State member.
        /// </summary>
        public void ExecuteState(GameTime a_game_time)
        {
            // Called every frame while the state is active; it receives the frame's GameTime.
            m_State(a_game_time);
        }

        /// <summary>
        /// Executes the EndState member.
        /// </summary>
        public void ExecuteEndState()
        {
            m_EndState();
        }
    }
}
