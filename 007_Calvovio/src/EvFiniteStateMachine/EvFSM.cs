using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;


namespace Calvovio.EvFiniteStateMachine
{
    // FSM Generique
    //--------------------
    public class EvFSM
    {
        /// <summary>
        /// Every FSM starts in the built-in initial state; no begin hook runs for it because Update
        /// only calls ExecuteBeginState on a change.
        /// </summary>
        public EvFSM()
        {
            m_InitialState = new EvStateTemplate<EvFSM>();
            m_InitialState.Set(this, BeginStateInitial, StateInitial, EndStateInitial, "INITIAL STATE");
            m_newState = null;
            m_currentState = m_InitialState; //every FSM has to start in an initial state.
        }

        public EvState CurrentState
        {
            get { return m_currentState; }
        }

        //
        // this state must be there always
        //
        //---------------------------------
        public void BeginStateInitial()
        {

        }
        public virtual void StateInitial(GameTime a_GameTime)
        {

        }
        public void EndStateInitial()
        {

        }
        //--------------------
        [Conditional("DEBUG_STATE")]
        public void PrintDebugStateName(Vector3 a_position)
        {
        }

        /// <summary>
        /// A pending state switches at the start of the next Update: end of old, then begin of new,
        /// then the new state runs in the same frame.
        /// </summary>
        public void Update(GameTime a_GameTime) //called every frame to update state
        {
            if (m_newState != null)
            {
                m_currentState.ExecuteEndState(); //do shutdown code on current state
                m_currentState = m_newState; //copy address of next state to current state
                m_newState = null; //mark state change complete
                m_currentState.ExecuteBeginState(); //do init for new state
            }

            m_currentState.ExecuteState(a_GameTime); //update the current state

        }

        //Test that the FSM is in a state.
        public bool IsState(EvState a_State)
        {
            return m_currentState == a_State;
        }

        //Changing a state.  This doesn't actually change the state,
        // it just sets the next state variable (see Update above)
        public void GoToState(EvState a_newState)
        {
            m_newState = a_newState; //mark next state
        }


        //PRIVATE MEMBERS
        private EvState m_currentState; //address of the current state
        private EvState m_newState; //address of the state we need to switch to
        private EvStateTemplate<EvFSM> m_InitialState; //the FSM's initial state (should be set by constructor)
    };

    /// <summary>
    /// Lets the owning object receive the initial-state update through IEvFSMObject.
    /// </summary>
    public class EvFSMTemplate<T> : EvFSM where T : IEvFSMObject
    {
        public EvFSMTemplate(T a_Instance)
        {
            m_Instance = a_Instance;
        }
        public override void StateInitial(GameTime a_GameTime)
        {
            base.StateInitial(a_GameTime);
            m_Instance.StateInitial(a_GameTime);
        }

        private T m_Instance;
    };
}
