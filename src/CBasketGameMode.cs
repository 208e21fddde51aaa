/*
 * Defines the basketball match layer: opening it starts a match, and when CaptureInput is set at
 * construction it registers one input group that sends key, mouse and gamepad actions to the local
 * player of the controller that raised them. Each handler looks up that player and casts it to
 * CBasketPlayer. It acts only when the cast succeeds and the player is playing. Closing the layer
 * reopens the menu named by ParentMenuName unless all layers are closing. Quitting a match also
 * runs OnCancelMatchSetup after the base quit.
 */
using Engine;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Gui.API;
using Engine.Games;
using Engine.Games.Sports;
using Engine.Saving.API;
using Microsoft.Xna.Framework.Input;

namespace Basket
{
    public class CBasketGameMode : CGameMode
    {
        /// <summary>
        /// Name of the layer reopened when this mode closes on its own. Subclasses set it in their
        /// constructors, and it is passed unchanged to LayerManager.OpenLayer.
        /// </summary>
        protected string ParentMenuName { get; set; }

        public CBasketGameMode( Engine.Gui.CLayerParams param )
            :base( param )
        {
            // The input group is built only here, so the value of CaptureInput at construction
            // decides whether this mode gets player controls at all.
            if ( CaptureInput )
            {
                AddInputActionGroup( CreatePlayerInputGroup() );
            }
        }

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );

            StartMatch();
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );

            // When every layer is closing at once, the parent menu is not reopened, so only a
            // close of this layer alone returns to the menu.
            if ( !closingAllLayers )
            {
                LayerManager.OpenLayer( ParentMenuName, null );
            }
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
        }

        public override void QuitMatch( bool closingAllLayers )
        {
            base.QuitMatch( closingAllLayers );

            // Runs after base.QuitMatch returns, so cancelling match setup is the last step of
            // quitting.
            OnCancelMatchSetup();
        }

        protected override IFreeCamera FreeCamera
        {
            // Looks up the camera registered under the name Free on every read, returning whatever
            // CameraManager gives for that name and type.
            get { return CameraManager.GetCamera<IFreeCamera>( "Free" ); }
        }

        private CActionGroup CreatePlayerInputGroup()
        {
            CActionGroup group = new CActionGroup();
            // Keyboard and mouse bindings are added only on PC, while the gamepad bindings below
            // are added on every platform.
            if ( CPlatform.IsPC )
            {
                group.AddAction( new TAction( TAction.EDescriptor.Keyboard, Keys.Tab, OnChangeCamera ) );
                // Escape, like gamepad Start, goes to OnPause, and no player or IsPlaying check is
                // made for it here.
                group.AddAction( new TAction( TAction.EDescriptor.Keyboard, Keys.Escape, OnPause ) );
                // Up arrow and a left mouse click shoot at once through ShootBall, while Space
                // splits a shot into a press (OnBeginShot) and a release (OnEndShot).
                group.AddAction( new TAction( TAction.EDescriptor.Keyboard, Keys.Up, OnShoot ) );
                group.AddAction( new TAction( TAction.EDescriptor.Keyboard, Keys.Space, OnBeginShot ) );
                group.AddAction( new TAction( TAction.EDescriptor.KeyboardReleased, Keys.Space, OnEndShot ) );
                group.AddAction( new TAction( TAction.EDescriptor.MouseClicked, TAction.EMouseButton.Left, OnShoot ) );
            }
            TAction.EDescriptor gamePad = TAction.EDescriptor.GamePad;
            TAction.EDescriptor gamePadReleased = TAction.EDescriptor.GamePadReleased;
            // Gamepad A mirrors Space: pressing begins the shot and releasing ends it. The gamepad
            // has no direct ShootBall binding.
            group.AddAction( new TAction( gamePad, Microsoft.Xna.Framework.Input.Buttons.A, OnBeginShot ) );
            group.AddAction( new TAction( gamePadReleased, Microsoft.Xna.Framework.Input.Buttons.A, OnEndShot ) );
            group.AddAction( new TAction( gamePad, Microsoft.Xna.Framework.Input.Buttons.Start, OnPause ) );
            group.AddAction( new TAction( gamePad, Microsoft.Xna.Framework.Input.Buttons.Y, OnChangeCamera ) );
            return group;
        }

        private void OnShoot( TAction action, EControllerId controllerId )
        {
            // The controller id picks the local player, so each controller drives only its own
            // player. A missing player, or one that is not a CBasketPlayer, makes the as-cast
            // yield null and the action is ignored.
            CBasketPlayer player = GetLocalPlayer( controllerId ) as CBasketPlayer;
            if ( player != null && player.IsPlaying )
            {
                player.ShootBall();
            }
        }

        private void OnBeginShot( TAction action, EControllerId controllerId )
        {
            CBasketPlayer player = GetLocalPlayer( controllerId ) as CBasketPlayer;
            if ( player != null && player.IsPlaying )
            {
                // Ignored unless the player is playing, so a press before play starts never begins
                // a shot.
                player.OnBeginShot();
            }
        }

        private void OnEndShot( TAction action, EControllerId controllerId )
        {
            CBasketPlayer player = GetLocalPlayer( controllerId ) as CBasketPlayer;
            if ( player != null && player.IsPlaying )
            {
                // A release is also dropped when the player is not playing, so a shot begun
                // earlier gets no OnEndShot if play stopped in between.
                player.OnEndShot();
            }
        }

        private void OnChangeCamera( TAction action, EControllerId controllerId )
        {
            CBasketPlayer player = GetLocalPlayer( controllerId ) as CBasketPlayer;
            if ( player != null && player.IsPlaying )
            {
                // Camera changes are gated on IsPlaying too, so Tab or Y does nothing while the
                // player is not playing.
                player.ChangeCamera();
            }
        }
    }
}
