/*
 * Split-screen challenge mode that returns to the local multiplayer menu. It sets IsSplitScreen,
 * so the base skips profile progress and reopens without choosing a match. Multiple cameras are
 * allowed only while this layer is open.
 */
using Engine;
using Engine.Gui;

namespace Basket
{
	public class CSplitScreenChallengeGameMode : CChallengeGameMode
	{
		#region Construction

		public CSplitScreenChallengeGameMode( CLayerParams param ) : base( param )
		{
			ParentMenuName = "LocalMultiplayerMenu";
			IsSplitScreen = true;
		}

		#endregion

		#region Layer Overrides

		protected override void OnOpen( object param )
		{
			base.OnOpen( param );

			// Enabled after the base open has selected the match.
			Engine.Graphics.API.CameraManager.AllowMultipleCameras = true;
		}

		protected override void OnClose( bool closingAllLayers )
		{
			base.OnClose( closingAllLayers );

			// Disabled again after the base close.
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
