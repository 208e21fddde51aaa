/*
 * Challenge mode menu that offers a new game and, when the first controller's profile has a saved
 * challenge, a continue option. Starting a new game over an existing save first opens a
 * confirmation dialog. The confirmation callback, or a direct call when there is no save, closes
 * the menu and opens the challenge game mode set to select the first match.
 */
using Engine.Gui;
using API = Engine.Gui.API;

namespace Basket
{
    public class CChallengeMenu : CMenu
    {
        #region Construction

        public CChallengeMenu( CLayerParams param )
            : base( param )
        {
        }

        #endregion

        #region Private Properties

        private bool SavedGame
        {
            get
            {
                // Only the profile of controller slot 0 is checked; with no profile the menu
                // behaves as if nothing were saved.
                CProfileData profile = Engine.Input.API.ControllerManager.GetProfileData<CProfileData>( 0 );
                if( profile == null ){
                    return false;
                }
                return profile.ChallengeProgressSaved();
            }
        }

        #endregion

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            RegisterButtonCallback( "NewGame", OnNewGame );
            // The saved state is read once, when the menu opens.
            EnableButton( "ContinueGame", SavedGame );
            base.OnOpen( null );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            // Passing null removes the callback that OnOpen registered.
            RegisterButtonCallback( "NewGame", null );
            base.OnClose( closingAllLayers );
        }

        #endregion

        #region Private Methods

        private void OnNewGame()
        {
            if( SavedGame ){
                // Overwrite saved game?
                CDialogParams dialogParams = new CDialogParams( OnConfirmOverwrite, null );
                API.LayerManager.OpenLayer( "OverwriteSavedGameDialog", dialogParams );
            }else{
                OnConfirmOverwrite();
            }
        }

        private void OnConfirmOverwrite()
        {
            CloseThisLayer();
            CChallengeGameMode.COpenParams openParams = new CChallengeGameMode.COpenParams
            {
                SelectFirstMatch = true
            };
            API.LayerManager.OpenLayer( "ChallengeGameMode", openParams );
        }

        #endregion
    }
}
