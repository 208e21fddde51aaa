/*
 * Main menu with an Unlock button that is visible only in the demo version. Pressing it opens the
 * marketplace dialog when controller 0 can purchase. It then polls about every 500 ms until the
 * demo flag clears. Once it clears, the menu hides the button, resets focus and opens the purchase
 * confirmation dialog.
 */
using Engine;
using Engine.Common;
using Engine.Gui;
using Engine.Input;

namespace Basket
{
	public class CMainMenu : CMenu
	{
		#region Private Members

		/// <summary>
		/// Set by OnUnlock, and cleared on open, on close, or once the purchase is detected.
		/// </summary>
		private bool mCheckPurchase;

		private TTime mPurchaseTimer;

		#endregion

		#region Construction

		public CMainMenu( CLayerParams param ) : base( param )
		{
			mPurchaseTimer = new TTime();
		}

		#endregion

		#region CMenu Overrides

		protected override void OnOpen( object param )
		{
			RegisterButtonCallback( "Unlock", OnUnlock );
			HideWindow( "Unlock", !CPlatform.IsDemoVersion );

			mCheckPurchase = false;
			mPurchaseTimer.Clear();

			// Null is passed whatever parameter this layer was opened with.
			base.OnOpen( null );
		}

		protected override void OnClose( bool closingAllLayers )
		{
			// The callback is unregistered while the menu is closed.
			RegisterButtonCallback( "Unlock", null );
			mCheckPurchase = false;

			base.OnClose( closingAllLayers );
		}

		public override void Update( TTime elapsed )
		{
			if ( mCheckPurchase ) 
			{
				mPurchaseTimer += elapsed;
				// The timer is cleared at each check, so the demo flag is tested roughly twice a
				// second.
				if ( mPurchaseTimer.Milliseconds > 500 ) 
				{
					mPurchaseTimer.Clear();
					if ( !CPlatform.IsDemoVersion ) 
					{
						HideWindow( "Unlock", true );
						mCheckPurchase = false;

						ClearFocus();
						ResetFocus();

						Engine.Gui.API.LayerManager.OpenLayer( "PurchaseConfirmationDialog", null );
					}
				}
			}

			base.Update( elapsed );
		}
		#endregion

		#region Private Methods

		private void OnUnlock()
		{
			IController controller = Engine.Input.API.ControllerManager.GetActiveController( 0 );
			// Only the active controller of player 0 is asked whether it can purchase.
			if ( controller != null && controller.CanPurchase ) 
			{
				mCheckPurchase = true;

				CPlatform.ShowMarketplaceDialog( controller.PlayerIndex );
			}
			else 
			{
				Engine.Gui.API.LayerManager.OpenLayer( "PurchaseNotAllowedDialog", null );
			}
		}

		#endregion
	}
}
