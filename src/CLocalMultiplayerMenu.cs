/*
 * Local multiplayer game selection menu that shows a help panel for whichever mode button has
 * focus. In the demo build the Challenge and Arcade buttons are disabled and a full-version notice
 * appears while either has focus. Focus callbacks are registered on open and removed on close.
 * Cancelling also turns off the second active controller.
 */
using Engine;
using Engine.Gui;
using Engine.Input;

namespace Basket
{
    public class CLocalMultiplayerMenu : CMenu
    {
        #region Construction

        public CLocalMultiplayerMenu( CLayerParams param )
            : base( param )
        {
        }

        #endregion

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            RegisterFocusCallback( "Classic", OnClassicFocus );
            RegisterFocusCallback( "Challenge", OnChallengeFocus );
            RegisterFocusCallback( "Arcade", OnArcadeFocus );

            // All help panels start hidden; focus callbacks show the panel for the focused button.
            HideWindow( "ClassicHelp", true );
            HideWindow( "ChallengeHelp", true );
            HideWindow( "ArcadeHelp", true );
            HideWindow( "FullVersion", true );
            EnableButton( "Challenge", !CPlatform.IsDemoVersion );
            EnableButton( "Arcade", !CPlatform.IsDemoVersion );
            base.OnOpen( null );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            RegisterFocusCallback( "Classic", null );
            RegisterFocusCallback( "Challenge", null );
            RegisterFocusCallback( "Arcade", null );
            base.OnClose( closingAllLayers );
        }

        protected override void OnCancel( Engine.Input.TAction action, Engine.Input.EControllerId controllerId )
        {
            // Deactivate Player2
            if( Engine.Input.API.ControllerManager.ActiveControllersCount > 1 ){
                // Active controller index 1 is the second player; it is disabled so a later menu
                // starts with one player.
                IController player2 = Engine.Input.API.ControllerManager.GetActiveController( 1 );
                if( player2 != null ){
                    Engine.Input.API.ControllerManager.EnableController( player2.Id, false );
                }
            }
            base.OnCancel( action, controllerId );
        }

        #endregion

        #region Focus Callback Methods

        private void OnClassicFocus( bool gain )
        {
            HideWindow( "ClassicHelp", !gain );
        }

        private void OnChallengeFocus( bool gain )
        {
            HideWindow( "ChallengeHelp", !gain );
            // The notice is hidden unless focus is gained in the demo build. In the full build,
            // !IsDemoVersion is true, so it stays hidden whatever the focus.
            HideWindow( "FullVersion", !gain || !CPlatform.IsDemoVersion );
        }

        private void OnArcadeFocus( bool gain )
        {
            HideWindow( "ArcadeHelp", !gain );
            HideWindow( "FullVersion", !gain || !CPlatform.IsDemoVersion );
        }
        #endregion

    }
}
