/*
 * Two-player lobby screen that places the lobby camera and both player avatars, and fills in or
 * hides each side's player name. Both names are cleared before the base lobby opens. The base
 * class then calls the overrides to update the prompts and names and to leave the lobby. Starting
 * leads to the local multiplayer menu, and backing out leads to the main menu.
 */
using Engine;
using Engine.Gui;
using Engine.Input;
using Engine.Games;
using System.Text;
using Xna = Microsoft.Xna.Framework;

namespace Basket
{
    public class CTwoPlayerLobbyScreen : CTwoPlayerLobby
    {
        public CTwoPlayerLobbyScreen( CLayerParams param )
            : base( param )
        {
            CameraName = "Lobby";
            CameraPosition = new TVector3( 0, 0.6f, -4 );
            // The avatars sit one unit to either side of the centre on X.
            LeftAvatarTransform = Xna.Matrix.CreateTranslation( 1, 0, 0 );
            RightAvatarTransform = Xna.Matrix.CreateTranslation( -1, 0, 0 );
        }

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            // Null clears both name labels so names from an earlier session are not shown.
            UpdatePlayerName( null, true );
            UpdatePlayerName( null, false );
            base.OnOpen( param );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
        }

        #endregion

        #region CTwoPlayerLobby Overrides

        protected override void ShowButtons( bool player2Joined )
        {
            // Before player 2 joins, only player 2's join prompt shows. After joining, player 1's
            // and player 2's other prompts show.
            HideWindow( "Player1PressA", !player2Joined );
            HideWindow( "Player2PressA", player2Joined );
            HideWindow( "Player2PressB", !player2Joined );
        }

        protected override void OpenGameModeLayer()
        {
            Engine.Gui.API.LayerManager.OpenLayer( "LocalMultiplayerMenu", null );
        }

        protected override void OpenParentMenu()
        {
            Engine.Gui.API.LayerManager.OpenLayer( "MainMenu", null );
        }

        protected override void UpdatePlayerName( IController controller, bool leftSide )
        {
            string controlName = leftSide ? "Player1Name" : "Player2Name";
            string text = controller != null ? controller.ProfileName : "";
            ChangeLabelText( controlName, new StringBuilder( text ) );
            // An empty or missing profile name hides the label instead of showing a blank one.
            HideWindow( controlName, string.IsNullOrEmpty( text ) );
        }

        #endregion
    }
}
