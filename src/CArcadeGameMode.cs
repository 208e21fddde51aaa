/*
 * Arcade single-player match layer that keeps all of its match handling in CBasketGameMode. It
 * only sets the menu to return to, and every override passes straight through to the base class.
 */
using System;
using Engine;
using Engine.Gui;
using Microsoft.Xna.Framework;
using Maths = System.Math;


namespace Basket
{
    public class CArcadeGameMode : CBasketGameMode
    {
        #region Construction

        public CArcadeGameMode( CLayerParams param )
            : base( param )
        {
            // Menu layer the match goes back to when it ends; the split-screen subclass replaces
            // this value in its own constructor.
            ParentMenuName = "SinglePlayerMenu";
        }

        #endregion

        #region CLayer Overrides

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

        #endregion
    }
}
