/*
 * Single-player game selection menu. Challenge closes this menu and opens the challenge menu,
 * while Arcade closes it and opens the arcade game mode. In the demo build Challenge is disabled,
 * but Arcade stays enabled and first opens a restrictions dialog. Focus callbacks show each mode's
 * help panel, and the full-version notice appears only while Challenge has focus in the demo.
 */
using Engine;
using Engine.Gui;
using API = Engine.Gui.API;


namespace Basket
{
    public class CSinglePlayerMenu : CMenu
    {
        #region Construction

        public CSinglePlayerMenu( CLayerParams param )
            : base( param )
        {
        }

        #endregion

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            RegisterButtonCallback( "Challenge", OnPlayChallenge );
            RegisterButtonCallback( "Arcade", OnPlayArcade );

            RegisterFocusCallback( "Classic", OnClassicFocus );
            RegisterFocusCallback( "Challenge", OnChallengeFocus );
            RegisterFocusCallback( "Arcade", OnArcadeFocus );

            HideWindow( "ClassicHelp", true );
            HideWindow( "ChallengeHelp", true );
            HideWindow( "ArcadeHelp", true );
            HideWindow( "FullVersion", true );
            // Only Challenge is disabled; the Arcade button stays usable in the demo build.
            EnableButton( "Challenge", !CPlatform.IsDemoVersion );
            base.OnOpen( null );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            RegisterFocusCallback( "Classic", null );
            RegisterFocusCallback( "Challenge", null );
            RegisterFocusCallback( "Arcade", null );
            RegisterButtonCallback( "Challenge", null );
            RegisterButtonCallback( "Arcade", null );
            base.OnClose( closingAllLayers );
        }

        #endregion

        #region Private Methods

        private void OnPlayChallenge()
        {
            CloseThisLayer();
            API.LayerManager.OpenLayer( "ChallengeMenu", null );
        }

        private void OnPlayArcade()
        {
            if( CPlatform.IsDemoVersion ){
                // The dialog opens first; the arcade game mode then opens in both builds.
                API.LayerManager.OpenLayer( "ArcadeTrialRestrictionsDialog", null );
            }
            CloseThisLayer();
            API.LayerManager.OpenLayer( "ArcadeGameMode", null );
        }

        #region Focus Callback Methods

        private void OnClassicFocus( bool gain )
        {
            HideWindow( "ClassicHelp", !gain );
        }

        private void OnChallengeFocus( bool gain )
        {
            HideWindow( "ChallengeHelp", !gain );
            HideWindow( "FullVersion", !gain || !CPlatform.IsDemoVersion );
        }

        private void OnArcadeFocus( bool gain )
        {
            HideWindow( "ArcadeHelp", !gain );
        }

        #endregion

        #endregion
    }
}
