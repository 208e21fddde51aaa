/*
 * Moves a basket's rim and net bodies back and forth along Z between -maxDistance and
 * +maxDistance, raising their speed from minSpeed towards maxSpeed over time. The entity starts
 * disabled; Start sets both bodies moving at minSpeed along +Z and enables updates, Stop disables
 * them, and Restart resets the bodies before starting them again. Each Update reverses any body
 * past a bound, then raises its speed, then copies the body transforms onto the rim model and net
 * mesh. Every step skips whichever of the four objects is null.
 */
using Engine;
using Engine.Logic;
using Engine.Physics;
using Engine.Graphics;


namespace Basket
{
    public class CBasketMover : CEntity
    {
        private IModel mRimModel;
        private IEditableMesh mNetMesh;
        private IBody mRimBody;
        private IBody mNetBody;

        private float mMinSpeed;
        private float mMaxSpeed;

        private float mMaxDistance;
        private float mSpeedRate;

        public CBasketMover( int entityId, IModel rimModel, IEditableMesh netMesh, IBody rimBody, IBody netBody,
                             float minSpeed, float maxSpeed, float speedRate, float maxDistance )
            : base( entityId )
        {
            mRimModel = rimModel;
            mNetMesh = netMesh;
            mRimBody = rimBody;
            mNetBody = netBody;

            mMinSpeed = minSpeed;
            mMaxSpeed = maxSpeed;
            mSpeedRate = speedRate;
            mMaxDistance = maxDistance;

            // Nothing moves until Start is called.
            Enabled = false;
        }

        #region CEntity Overrides

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            UpdateBodies( elapsed );
            IncreaseSpeed( elapsed );
            // Runs after the velocity changes so the visuals match the body transforms for this
            // frame.
            SyncVisualModels();
        }

        #endregion

        #region Private Methods

        private void SyncVisualModels()
        {
            if( mRimModel != null && mRimBody != null ){
                mRimModel.Transform = mRimBody.WorldMatrix;
                // The rim model needs ApplyTransforms after its transform is set; the net mesh
                // only gets its Transform.
                mRimModel.ApplyTransforms();
            }

            if( mNetMesh != null && mNetBody != null ){
                mNetMesh.Transform = mNetBody.WorldMatrix;
            }
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            BeginMoveBodies();
            SyncVisualModels();
            Enabled = true;
        }

        public void Stop()
        {
            Enabled = false;
        }

        public void Restart()
        {
            if( mRimBody != null ){
                // Bodies are reset before they move again, so a restart begins from each body's
                // reset state.
                mRimBody.Reset();
            }

            if( mNetBody != null ){
                mNetBody.Reset();
            }

            BeginMoveBodies();
            SyncVisualModels();
        }

        #endregion

        private void BeginMoveBodies()
        {
            // The motion starts towards +Z at the minimum speed; IncreaseSpeed then ramps it up.
            TVector3 vector = new TVector3( 0, 0, mMinSpeed );
            if( mRimBody != null ){
                mRimBody.LinearVelocity = vector;
            }
            if( mNetBody != null ){
                mNetBody.LinearVelocity = vector;
            }
        }

        private void UpdateBodies( TTime elapsed )
        {
            if( mRimBody != null ){
                if( BodyMustInvertMovement( mRimBody ) ){
                    mRimBody.LinearVelocity = -mRimBody.LinearVelocity;
                }
            }

            if( mNetBody != null ){
                if( BodyMustInvertMovement( mNetBody ) ){
                    mNetBody.LinearVelocity = -mNetBody.LinearVelocity;
                }
            }
        }

        /// <summary>
        /// Reverses a body only while it is moving outward past a bound. A body already past the
        /// bound and heading back is left alone, so it does not flip every frame. With maxDistance
        /// 1, a body at Z 1.05 moving +Z reverses, while one at Z 1.05 moving -Z does not.
        /// </summary>
        private bool BodyMustInvertMovement( IBody body )
        {
            // If it is into the movement to the max distance,
            // the max positive speed and invert movement
            if( body.LinearVelocity.Z > 0 && body.Position.Z > mMaxDistance ){
                return true;
            }
            // If it is into the backward movement, and to the min distance,
            // the min negative speed and invert movement
            if( body.LinearVelocity.Z < 0 && body.Position.Z < -mMaxDistance ){
                return true;
            }
            return false;
        }


        // Smoothly increment body speed to the speed limit
        private void IncreaseSpeed( TTime elapsed )
        {
            if( mRimBody != null ){
                // The speed rises by speedRate per second and is clamped to the range. With min
                // 0.5, max 2, rate 0.5 and a 0.1 s frame, a speed of 0.5 becomes 0.55.
                float speed = mRimBody.LinearVelocity.Length + elapsed.FloatSeconds * mSpeedRate;
                speed = CMath.Clamp( speed, mMinSpeed, mMaxSpeed );
                // Rebuilt from the normalized velocity, so the direction set by a reversal is kept
                // and only the magnitude changes.
                mRimBody.LinearVelocity = mRimBody.LinearVelocity.GetNormalized() * speed;
            }

            if( mNetBody != null ){
                float speed = mNetBody.LinearVelocity.Length + elapsed.FloatSeconds * mSpeedRate;
                speed = CMath.Clamp( speed, mMinSpeed, mMaxSpeed );
                mNetBody.LinearVelocity = mNetBody.LinearVelocity.GetNormalized() * speed;
            }
        }
    }
}
