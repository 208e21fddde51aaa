/*
 * Basketball that detects when it passes through a net's scoring area and reports each ball
 * position to a net ripple effect. Each Update moves the target point with a moving net, tests the
 * path travelled since the previous frame against a small sphere under the net centre, and then
 * stores the current position for the next frame. AddToSimulation turns scoring detection on and
 * RemoveFromSimulation turns it off. A score is read through IsInsideBasket, which clears the flag
 * as it returns it.
 */
using Engine;
using Engine.Logic;
using Engine.Physics;
using Engine.Graphics;
using Engine.Games.Sports;
using SynapseGaming.LightingSystem.Core;
using Xna = Microsoft.Xna.Framework;

namespace Basket
{
    public class CBasketBall : CBall
    {
        private IBody mTargetBody;
        private TVector3 mTargetPoint;
        /// <summary>
        /// Target point as computed at construction; a moving target is rebuilt from this value
        /// every frame rather than shifted step by step.
        /// </summary>
        private TVector3 mInitialTargetPoint;

        private bool mMovingTarget;
        private bool mCheckBasket;
        private bool mInsideBasket;
        private CNetRippler mNetRippler;

        // Previous position of the ball
        private TVector3 mPreviousPosition;

        public bool IsBonusBall { get; private set; }

        public CBasketBall( int entityId, CBallParams param, bool bonusBall,
                            TVector3 position, Xna.Quaternion orientation, IBody targetNet,
                            bool movingTarget, CNetRippler netRippler,
                            IModelInstanceContainer container, int instanceIndex )
            : base( entityId, param, position, orientation, container, instanceIndex )
        {
            UpdateOrder = 10;

            if( targetNet != null ){
                // The target sits 0.7 ball radii below the net's shape centre. For a ball of
                // radius 0.12 it is 0.084 below that centre.
                mTargetPoint = targetNet.ShapeCenter - new TVector3( 0, Radius * 0.7f, 0 ); // Down center
            }

            mInitialTargetPoint = mTargetPoint;
            mTargetBody = targetNet;

            mMovingTarget = movingTarget;
            mNetRippler = netRippler;
            mCheckBasket = false;
            mInsideBasket = false;
            IsBonusBall = bonusBall;
            mPreviousPosition = position;
        }

        #region CBall Overrides

        public override void Release()
        {
            mTargetBody = null;
            mNetRippler = null;
            mCheckBasket = false;
            mInsideBasket = false;
            base.Release();
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );

            // If it is an moving target, update position
            if( mMovingTarget && mTargetBody != null ){
                // The target is the construction-time point offset by the net body's current
                // position.
                mTargetPoint = mInitialTargetPoint + mTargetBody.Position;
            }

            TVector3 position = Position;

            if( mCheckBasket ){
                // CHECK IF THE BALL IS IN THE BASKET

                // Create a sphere with the net diameter
                Xna.BoundingSphere targetArea = new Xna.BoundingSphere( mTargetPoint.ToXnaVector3(), Radius * 0.75f );

                // Check for intersection with movement line
                TLine lineMovement = new TLine( mPreviousPosition, position );
                // Testing the segment from the last frame's position to the current one, instead
                // of the current point alone, still catches a fast ball that would skip over the
                // small sphere within a single frame.
                mInsideBasket = lineMovement.Intersects( targetArea );
                
                if( mInsideBasket ){
                    // Detection stops after the first hit, so one throw sets the flag once, until
                    // AddToSimulation runs again.
                    mCheckBasket = false;
                }
            }

            if( mNetRippler != null && InSimulation ){
                // Only a ball in the physics simulation disturbs the net; a ball that is held or
                // pulled back is not reported.
                mNetRippler.CheckBall( position.ToXnaVector3(), Radius );
            }
            
            // Must run on every frame, checking or not, so the next segment starts where the ball
            // really was.
            mPreviousPosition = position;
        }

        public override void AddToSimulation()
        {
            base.AddToSimulation();

            // When released: check basket
            mCheckBasket = true;
            mInsideBasket = false;
        }

        public override void RemoveFromSimulation()
        {
            base.RemoveFromSimulation();

            // When pulling back: stop check basket
            mCheckBasket = false;
            mInsideBasket = false;
        }

        #endregion

        public bool IsInsideBasket
        {
            get
            {
                // OnTrigger has not a right sequence of call, get value and unset
                bool inside = mInsideBasket;
                // The flag is cleared as it is read, so a score is returned to exactly one caller.
                if( mInsideBasket ){
                    mInsideBasket = false;
                }
                return inside;
            }
        }
    }
}
