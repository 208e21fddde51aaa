/*
 * Arcade game mode for two local players on a split screen, returning to the local multiplayer
 * menu when the match ends. Multiple cameras are switched on after the base layer opens and off
 * after it closes.
 */
using Engine;
using Engine.Gui;

namespace Basket
{
    public class CSplitScreenArcadeGameMode : CArcadeGameMode
    {
        #region Construction

        public CSplitScreenArcadeGameMode( CLayerParams param )
            : base( param )
        {
            ParentMenuName = "LocalMultiplayerMenu";
            IsSplitScreen = true;
        }

        #endregion

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );
            // Set after base.OnOpen, so it applies to this split-screen mode once the base setup
            // has run.
            Engine.Graphics.API.CameraManager.AllowMultipleCameras = true;
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );
            // Turned off after the base close, so later layers go back to a single camera.
            Engine.Graphics.API.CameraManager.AllowMultipleCameras = false;
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
        }

        public override void QuitMatch( bool closingAllLayers )
        {
            base.QuitMatch( closingAllLayers );
        }

        #endregion
    }
}
