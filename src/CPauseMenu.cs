/*
 * Pause menu that takes the running game mode as its open parameter, pauses it while open and
 * unpauses it on close. Restart restarts the match and Quit unpauses and quits it, and both then
 * close the menu. Restart is enabled unless the match is online and this machine is not the host.
 */
using Engine;
using Engine.Gui;
using Engine.Games.Sports;

namespace Basket
{
    public class CPauseMenu : CMenu
    {
        private IGameMode mGameMode;

        public CPauseMenu( CLayerParams param )
            : base( param )
        {
            mGameMode = null;
        }

        protected override void OnOpen( object param )
        {
            // A param that is not an IGameMode leaves mGameMode null. The menu still opens, and
            // its buttons then only close it.
            mGameMode = param as IGameMode;
            if ( mGameMode != null )
            {
                mGameMode.PauseMatch( true );
            }

            RegisterButtonCallback( "Restart",  OnRestart  );
            RegisterButtonCallback( "Quit",  OnQuit  );

            // Example: in an online match joined as a client this gives false and Restart is
            // disabled. Offline, as host, or with no game mode, it stays enabled.
            bool enableRestart = ( mGameMode == null || !mGameMode.IsOnlineMatch || mGameMode.IsOnlineHost );
            EnableButton( "Restart", enableRestart );

            // The base receives null rather than the game mode, and only after the callbacks and
            // button state are set.
            base.OnOpen( null );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            // Callbacks are cleared first so no button can reach the game mode once mGameMode is
            // reset below.
            RegisterButtonCallback( "Restart", null );
            RegisterButtonCallback( "Quit", null );

            if ( mGameMode != null )
            {
                mGameMode.PauseMatch( false );
            }
            mGameMode = null;

            base.OnClose( closingAllLayers );
        }

        private void OnRestart()
        {
            if ( mGameMode != null )
            {
                mGameMode.RestartMatch();
            }
            CloseThisLayer();
        }

        private void OnQuit()
        {
            if ( mGameMode != null )
            {
                // The match is unpaused before QuitMatch is called.
                mGameMode.PauseMatch( false );
                mGameMode.QuitMatch( false );
            }
            CloseThisLayer();
        }
    }
}
