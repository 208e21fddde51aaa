/*
 * Entity that drives a local player's list of named cameras taken from CameraManager. Activate,
 * Zoom, Interpolate and the Position and Rotation getters all act on the first camera in the list.
 * Change disables the current camera, steps mCurrentCamera round the list and enables the next
 * one. Each Update passes the current camera's position and look-at vector to this player's sound
 * listener if that camera is enabled. Each camera access first checks the index, and when the list
 * is empty or the lookup gives null it skips the step or returns a default value.
 */
using Engine;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Audio.API;
using Engine.Input;
using Engine.Logic;
using Engine.Gui;
using Engine.Games;
using Engine.Games.Sports;

namespace Basket
{
    public class CPlayerCamera : CEntity
    {
        /// <summary>
        /// Pitch used in every rotation this class sets. The other angle comes from the direction
        /// passed in, and the third is zero.
        /// </summary>
        public TAngle Pitch { get; set; }

        public bool ZoomEnabled { get; set; }

        private CArray<string> mCameras;

        private int mCurrentCamera;

        /// <summary>
        /// Base field of view for Zoom. It is 45 degrees until the first Activate with firstTime
        /// set copies it from the camera.
        /// </summary>
        private TAngle mDefaultFOV;

        /// <summary>
        /// The local player index is also used as the sound listener index.
        /// </summary>
        private int mListenerIndex;

        public CPlayerCamera( int entityId, int localPlayerIndex, bool splitScreen )
            : base( entityId )
        {
            // The list depends on the player index and on split screen. Its size sets how many
            // steps Change takes before it wraps.
            mCameras = CameraManager.GetPlayerCameras( localPlayerIndex, splitScreen );
            mCurrentCamera = 0;
            mDefaultFOV = new TAngle( 45.0f, TAngle.EUnits.Degrees );
            mListenerIndex = localPlayerIndex;
            ZoomEnabled = true;
        }

        public void Activate( bool firstTime, TVector3 position, TVector3 direction )
        {
            // Only index 0 is positioned, even after Change has moved to another camera.
            int i = 0;
            if ( mCameras.ValidIndex( i ) )
            {
                string cameraName = mCameras.Get( i );
                if ( firstTime )
                {
                    // The first camera is enabled only on the first activation, and later calls
                    // just move it.
                    CameraManager.EnableCamera( cameraName, true );
                }

                IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( cameraName );
                if ( camera != null )
                {
                    camera.Position = position;
                    camera.Rotation = new TAngle3( direction.AngleXZ, Pitch, TAngle.Zero );
                    if ( firstTime )
                    {
                        // Captured once, so later Zoom factors scale from the camera's own
                        // starting field of view rather than the 45 degree default.
                        mDefaultFOV = camera.FieldOfView;
                    }
                }
            }
        }

        public void Zoom( float factor )
        {
            int i = 0;
            if ( ZoomEnabled && mCameras.ValidIndex( i ) )
            {
                string cameraName = mCameras.Get( i );
                ICamera camera = CameraManager.GetCamera( cameraName );
                if ( camera != null )
                {
                    // The factor is applied to the stored default each time, not to the current
                    // value, so repeated calls with the same factor give the same field of view.
                    camera.FieldOfView = mDefaultFOV.GetScaled( factor );
                }
            }
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            // Only the current camera, which Change moves through the list, feeds the listener.
            if ( mCameras.ValidIndex( mCurrentCamera ) )
            {
                string cameraName = mCameras.Get( mCurrentCamera );
                IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( cameraName );
                if ( camera != null && camera.Enabled )
                {
                    SoundPlayer.UpdateListener( mListenerIndex, camera.Position, camera.LookAtVector );
                }
            }
        }

        public TVector3 Position
        {
            get
            {
                // Returned as a default TVector3 when the list is empty or the camera lookup
                // fails. Rotation below behaves the same.
                TVector3 position = new TVector3();
                int i = 0;
                if ( mCameras.ValidIndex( i ) )
                {
                    string cameraName = mCameras.Get( i );
                    IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( cameraName );
                    if ( camera != null )
                    {
                        position = camera.Position;
                    }
                }
                return position;
            }
        }

        public TAngle3 Rotation
        {
            get
            {
                TAngle3 rotation = new TAngle3();
                int i = 0;
                if ( mCameras.ValidIndex( i ) )
                {
                    string cameraName = mCameras.Get( i );
                    IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( cameraName );
                    if ( camera != null )
                    {
                        rotation = camera.Rotation;
                    }
                }
                return rotation; 
            }
        }

        public void Change()
        {
            if (mCameras.ValidIndex(mCurrentCamera))
            {
                string oldCameraName = mCameras.Get(mCurrentCamera);
                CameraManager.EnableCamera(oldCameraName, false);
                // Wraps round. With three cameras the index goes 0, 1, 2 and then back to 0, and
                // ValidIndex above ensures the size is not zero.
                mCurrentCamera = (mCurrentCamera + 1) % mCameras.Size;
                string newCameraName = mCameras.Get(mCurrentCamera);
                CameraManager.EnableCamera(newCameraName, true);
                // An immediate Update with a freshly built TTime pushes the new camera to the
                // sound listener without waiting for the next frame.
                Update( new TTime() );
            }
        }

        public void Interpolate( TVector3 sourcePosition, TVector3 sourceDirection, TVector3 destPosition, TVector3 destDirection, float factor )
        {
            int i = 0;
            if ( mCameras.ValidIndex( i ) )
            {
                string cameraName = mCameras.Get( i );
                IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( cameraName );
                if ( camera != null )
                {
                    // factor 0 gives the source pose and 1 the destination. For example, 0.5
                    // places the camera halfway between the two positions.
                    camera.Position = sourcePosition.Lerp( destPosition, factor ); 
                    TAngle angle    = TAngle.Lerp( sourceDirection.AngleXZ, destDirection.AngleXZ, factor );
                    // Only the horizontal angle is interpolated, and the pitch stays at Pitch
                    // throughout.
                    camera.Rotation = new TAngle3( angle, Pitch, TAngle.Zero );
                }
            }
        }
    }
}
