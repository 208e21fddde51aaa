/*
 * Game-specific HUD layer that derives from CPlayerDisplayLayer and adds no behaviour of its own:
 * its open, close and update overrides only forward to the base class.
 */
using Engine;
using Engine.Math;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Games;
using Engine.Games.Sports;
using Engine.Gui;

namespace Basket
{
    public class CPlayerDisplay : CPlayerDisplayLayer
    {
        public CPlayerDisplay( CLayerParams param )
            : base( param )
        {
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
    }
}
