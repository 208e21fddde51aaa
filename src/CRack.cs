/*
 * A rack of balls placed at a scenery dummy and turned in the horizontal plane to face the basket.
 * The constructor builds a world matrix and shifts the visible model and the collision body
 * sideways by rackOffset. It then creates balls at the model's bones. In arcade, all five balls
 * are regular, stay in the simulation, and GetNextBall returns the sleeping ball nearest the
 * camera. Otherwise there are four regular balls and a final bonus ball, dealt strictly in order
 * until Reset. The match sets the camera and shot properties after construction.
 */
using System;
using Microsoft.Xna.Framework;
using Engine;
using Engine.Common;
using Engine.Common.Math;
using Engine.Games.Sports;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Physics;

namespace Basket
{
	public class CRack
	{
		#region Private Members

		private bool mArcade;

		private IModel mModel;
		/// <summary>
		/// The unshifted world matrix; the camera properties use this matrix, not the offset model.
		/// </summary>
		private Matrix mWorldMatrix;

		private CArray<int> mBallIds;
		private int mCurrentBallIndex;

		private Random mRandomGenerator;
		#endregion

		#region Construction

		public CRack( string modelName, string collisionModelName, TVector3 rackPos, float rackOffset, TVector3 basketPos, int firstBallEntityId, bool arcade,
			IBody targetNet, CNetRippler netRippler )
		{
			TVector3 dir = basketPos - rackPos;
			// Zeroing Y keeps the rack upright, so it only turns about the vertical axis.
			dir.Y = 0.0f;
			dir.Normalize();

			Matrix worldMatrix = Matrix.CreateWorld( rackPos.ToXnaVector3(), dir.ToXnaVector3(), Vector3.Up );

			mWorldMatrix = worldMatrix;

			mBallIds = new CArray<int>();

			mCurrentBallIndex = 0;

			mArcade = arcade;

			// Seeding with the first ball id makes each rack's random ball orientations the same
			// on every run.
			mRandomGenerator = new Random( firstBallEntityId );

			BasketPosition = basketPos;

			// Shifts along the rack's right axis. A rackOffset of 0.5 moves the model and the body
			// half a unit to the rack's right.
			Matrix rackWorld = mWorldMatrix * Matrix.CreateTranslation( mWorldMatrix.Right * rackOffset );

			mModel = Engine.Graphics.API.SceneManager.CreateModel( modelName );
			// With no model there are no bones, so no balls are created and GetNextBall finds
			// nothing.
			if ( mModel != null )
			{	
				mModel.Transform = rackWorld;
				mModel.ApplyTransforms();

				CreateBalls( firstBallEntityId, "DefaultBall", "BonusBall", targetNet, netRippler );
			}

			IBody body = Engine.Physics.API.Simulator.CreateCollisionModel( collisionModelName, rackWorld );
			if ( body != null )
			{
				// Lifts the body by half its bounding-box height.
				body.Position += new TVector3( 0, body.BBoxDimensions.Y * 0.5f, 0 );

				Engine.Physics.API.Simulator.AddBody( body );
			}
		}

		#endregion

		#region Public Properties

		public Matrix WorldMatrix
		{
			get
			{
				return mWorldMatrix;
			}
		}

		public float CameraDistance { get; set; }

		public float CameraHeight { get; set; }

		public TAngle CameraPitch { get; set; }

		public float BallDistance { get; set; }

		public float BallHeight { get; set; }

		public float BallShootAngle { get; set; }

		public float BallShootVelocity { get; set; }

		public float BallShootVelocityBias { get; set; }

		public TVector3 BasketPosition { get; private set; }

		public TVector3 CameraPosition
		{
			get
			{
				// Behind the rack by CameraDistance and raised by CameraHeight.
				return new TVector3( WorldMatrix.Translation + WorldMatrix.Backward * CameraDistance + Vector3.Up * CameraHeight );
			}
		}

		public TVector3 CameraDirection
		{
			get
			{
				return new TVector3( WorldMatrix.Forward );
			}
		}

		#endregion

		#region Private Methods

		private void CreateBalls( int firstEntityId, string ballName, string bonusBallName,
			IBody targetNet, CNetRippler netRippler )
		{
			// Dummy05 comes first, so in non-arcade mode the bonus ball sits at Dummy01.
			string[] dummyNames = new string[] { "Dummy05", "Dummy04", "Dummy03", "Dummy02", "Dummy01" };
			int ballCount = dummyNames.Length;

			IModelInstanceContainer ballContainer = null;
			CBallParams ballParams = CDatabase.Singleton.GetBallParams( ballName );
			if ( ballParams != null ) 
			{
				// The instance container holds only regular balls: 5 in arcade and 4 otherwise.
				// The bonus ball is given a null container.
				ballContainer = Engine.Graphics.API.SceneManager.CreateModelInstanceContainer( ballParams.ModelName, "models\\ball\\bballb", mArcade ? ballCount : ballCount - 1, null, true );
			}

			int containerIndex = 0;

			for ( int n = 0; n < ballCount; n++ )
			{
				bool isBonus = !mArcade && n == ballCount - 1;
				Matrix result = Matrix.Identity;
				// A ball whose bone is missing is skipped, and its id and container slot go to the
				// next ball.
				if ( mModel.GetBoneTransform( dummyNames[ n ], ref result ) )
				{
					CBallParams effectiveBallParams = CDatabase.Singleton.GetBallParams( isBonus ? bonusBallName : ballName );
					if ( effectiveBallParams != null ) 
					{
						mBallIds.Add( firstEntityId );

						CBasketBall ball = new CBasketBall( firstEntityId++, effectiveBallParams, isBonus, new TVector3( result.Translation ), GetRandomOrientation(), targetNet, mArcade, netRippler, isBonus ? null : ballContainer, containerIndex );

						if ( !isBonus )
						{
							containerIndex++;
						}

						Engine.Logic.API.World.AddEntity( ball );

						// Non-arcade balls stay out of the simulation until play needs them.
						if ( mArcade )
						{
							ball.AddToSimulation();
						}
					}
				}
			}
		}

		private Quaternion GetRandomOrientation()
		{
			// Each angle is in radians in the range [0, 3).
			float yaw = (float)( mRandomGenerator.NextDouble() * 3.0 );
			float pitch = (float)( mRandomGenerator.NextDouble() * 3.0 );
			float roll = (float)( mRandomGenerator.NextDouble() * 3.0 );

			return Quaternion.CreateFromYawPitchRoll( yaw, pitch, roll );
		}

		#endregion

		#region Public Methods

		public CBasketBall GetNextBall()
		{
			CBasketBall ball = null;
			if ( mArcade ) 
			{
				// Take the closest available ball to the camera
				TVector3 position = CameraPosition;
				float closestDistance = CMath.LargeFloat;
				for ( int n = 0; n < mBallIds.Size; n++ )
				{
					CBasketBall tmp = Engine.Logic.API.World.GetEntityAs<CBasketBall>( mBallIds.Get( n ) );
					// Only sleeping balls are candidates, so balls still in motion are passed
					// over. If none is sleeping, the result is null.
					if ( tmp != null && tmp.IsSleeping )
					{
						float distance = ( tmp.Position - position ).Length;

						if ( distance < closestDistance )
						{
							closestDistance = distance;
							ball = tmp;
						}
					}
				}
			}
			else if ( mCurrentBallIndex < mBallIds.Size )
			{// Get the next one in queue
				ball = Engine.Logic.API.World.GetEntityAs<CBasketBall>( mBallIds.Get( mCurrentBallIndex ) );
				// The index advances even if the lookup returns null. Past the last id, the method
				// returns null until Reset.
				mCurrentBallIndex++;
			}

			if ( ball != null ) 
			{
				// The handed-out ball is taken out of the simulation before it is returned.
				ball.RemoveFromSimulation();
			}

			return ball;
		}

		public void Reset()
		{
			mCurrentBallIndex = 0;

			// Restarts every ball and rewinds the queue. Arcade balls go back into the simulation,
			// and the others are removed again.
			for ( int n = mBallIds.Size, i = 0; i < n; i++ )
			{
				CBasketBall ball = Engine.Logic.API.World.GetEntityAs<CBasketBall>( mBallIds.Get( i ) );
				if ( ball != null )
				{
					ball.Restart();

					if ( mArcade )
					{
						ball.AddToSimulation();
					}
					else
					{
						ball.RemoveFromSimulation();
					}
				}
			}
		}

		#endregion
	}
}
