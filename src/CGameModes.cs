/*
 * Provides two concrete match modes on top of CBasketGameMode that differ only in the menu
 * reopened on close and in camera handling. The classic mode returns to SinglePlayerMenu. The
 * split-screen variant derives from it, replaces that menu with LocalMultiplayerMenu, and turns
 * CameraManager.AllowMultipleCameras on after opening and off after closing. Their other overrides
 * only call the base.
 */
using Engine;
using Engine.Math;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Gui.API;
using Engine.Games;
using Engine.Games.Sports;
using Engine.Saving.API;
using Microsoft.Xna.Framework.Input;
using Engine.UserProfiles.API;

namespace Basket
{
    public class CClassicGameMode : CBasketGameMode
    {
        public CClassicGameMode( Engine.Gui.CLayerParams param )
            : base( param )
        {
            ParentMenuName = "SinglePlayerMenu";
        }

        protected override void OnOpen( object param )
        {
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
        
        public override void QuitMatch( bool closingAllLayers )
        {
            base.QuitMatch( closingAllLayers );
        }
    }

    public class CSplitScreenClassicGameMode : CClassicGameMode
    {
        public CSplitScreenClassicGameMode( Engine.Gui.CLayerParams param )
            : base( param )
        {
            // Overwrites the value set by the CClassicGameMode constructor, which runs first.
            ParentMenuName = "LocalMultiplayerMenu";
        }

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );
            // Switched on only after base.OnOpen, and so after CBasketGameMode has called
            // StartMatch.
            CameraManager.AllowMultipleCameras = true;
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );
            // Reset after the base close, which may already have reopened the parent menu, and
            // reset whether or not all layers are closing.
            CameraManager.AllowMultipleCameras = false;
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
        }

        public override void QuitMatch( bool closingAllLayers )
        {
            base.QuitMatch( closingAllLayers );
        }
    }
}
