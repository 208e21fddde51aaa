/*
 * Extends the engine loading screen by putting the open parameter, read as a string, into the
 * Description label.
 */
using System.Text;
using Engine.Gui;

namespace Basket
{
    public class CLoadingScreen : Engine.Games.CLoadingScreen
    {
        public CLoadingScreen( CLayerParams param )
            : base( param )
        {
        }

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );

            // A param that is not a string gives null here, and the StringBuilder then starts
            // empty.
            ChangeLabelText( "Description", new StringBuilder( param as string ) );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );
        }
    }
}
