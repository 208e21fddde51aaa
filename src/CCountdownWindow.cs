/*
 * Shows a Ready then Go countdown as a three-state machine. Opening the layer hides both windows
 * and begins at Ready, each timed state moves on once it has looped for more than 1500 ms, and
 * entering Off closes the layer. Each enter step shows its window and plays its sound, and each
 * leave step hides that window again. GreenLight is true only while Go is the current state.
 */
using Engine;
using Engine.Audio.API;
using Engine.Gui;
using Engine.Games.Sports;
using Engine.Logic;

namespace Basket
{
    public class CCountdownWindow : CLayer, ICountdownLayer
    {
        private enum EState
        {
            Ready,
            Go,
            Off,
        }

        /// <summary>
        /// Starts false, and this class's own code never reads it, so it does not hold the
        /// countdown here.
        /// </summary>
        public bool Paused { get; set; }

        public CCountdownWindow( CLayerParams param )
            : base( param )
        {
            Paused = false;

            StateMachine.AddState( new TState( (int) EState.Ready, OnEnterReadyState, OnLoopReadyState, OnLeaveReadyState ) );
            StateMachine.AddState( new TState( (int) EState.Go, OnEnterGoState, OnLoopGoState, OnLeaveGoState ) );
            // Off has no loop or leave handler because entering it closes the layer, and OnClose
            // then ends the state machine.
            StateMachine.AddState( new TState( (int) EState.Off, OnEnterOffState, null, null ) );
        }

        private void OnEnterReadyState()
        {
            HideWindow( "Ready", false );
            HideWindow( "Go", true );
            SoundPlayer.PlaySound( "Ready" );
        }

        private int OnLoopReadyState( TTime elapsed )
        {
            EState newState = EState.Ready;
            // Returning the same id keeps Ready. Once the loop time passes 1500 ms, e.g. at 1516,
            // the id of Go is returned and the machine switches.
            if ( StateMachine.CurrentStateLoopTime.Milliseconds > 1500 )
            {
                newState = EState.Go;
            }

            return (int) newState;
        }

        private void OnLeaveReadyState()
        {
            HideWindow( "Ready", true );
        }

        private void OnEnterGoState()
        {
            HideWindow( "Go", false );
            SoundPlayer.PlaySound( "Go" );
        }

        private int OnLoopGoState( TTime elapsed )
        {
            EState newState = EState.Go;
            if ( StateMachine.CurrentStateLoopTime.Milliseconds > 1500 )
            {
                // Go uses the same 1500 ms threshold as Ready, so each word stays up for just over
                // 1500 ms before the next step.
                newState = EState.Off;
            }

            return (int) newState;
        }

        private void OnLeaveGoState()
        {
            HideWindow( "Go", true );
        }

        private void OnEnterOffState()
        {
            CloseThisLayer();
        }

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );

            // Both windows are hidden before Begin, so nothing shows until the Ready enter step
            // reveals its window.
            HideWindow( "Ready", true );
            HideWindow( "Go", true );

            StateMachine.Begin( (int) EState.Ready );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );

            StateMachine.End();
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
        }

        /// <summary>
        /// Lets callers poll whether play may start. It is false during Ready and again once Off
        /// has been entered.
        /// </summary>
        public bool GreenLight
        {
            get { return ( StateMachine.CurrentStateId == (int) EState.Go ); }
        }
    }
}
