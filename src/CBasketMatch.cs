/*
 * Sets up a basketball match once loading ends. It first creates two net ripplers and, in the
 * arcade modes, two basket movers as world entities. It then builds each local player's racks from
 * the custom match properties. The racks look up the ripplers by the ids stored in mNetRipplerIds,
 * so InitBaskets has to run before InitRacks. The stored mover ids are used later to start the
 * movers when play begins, stop them at results and reset them on restart. In the challenge modes
 * the objective counts as met as soon as any local player reaches the target score.
 */
using Microsoft.Xna.Framework;

using Engine;
using Engine.Audio;
using Engine.Common;
using Engine.Common.Math;
using Engine.Games.Sports;
using Engine.Graphics;
using Engine.Input;
using Engine.Logic;
using Engine.Physics;

namespace Basket
{
	public class CBasketMatch : CMatch
	{
		#region Private Members

		/// <summary>
		/// Custom properties from the match parameters; every rack, camera, shot and basket-motion
		/// value is read from here by key.
		/// </summary>
		private CPropertyParser mMatchProperties;

		/// <summary>
		/// World entity ids of the two net ripplers, where index 0 is Net1 and index 1 is Net2;
		/// InitBaskets fills them.
		/// </summary>
		private int[] mNetRipplerIds;

		/// <summary>
		/// World entity ids of the two basket movers. They are assigned only in the arcade modes,
		/// and every read is behind the same arcade check.
		/// </summary>
		private int[] mBasketMoverIds;

		#endregion

		#region Construction

		public CBasketMatch( CMatchParams param ) : base( param )
		{
			mMatchProperties = param.GetCustomProperties();

			// Both arrays hold exactly two entries, one per basket.
			mNetRipplerIds = new int[ 2 ];
			mBasketMoverIds = new int[ 2 ];
		}

		#endregion

		#region CMatch Overrides

		protected override void Update( TTime elapsed )
		{
			base.Update( elapsed );
		}

		protected override void OnFinalLoadingStep()
		{
			base.OnFinalLoadingStep();

			// Must come first, because InitRacks reads mNetRipplerIds to find each player's
			// rippler.
			InitBaskets();
			InitRacks();
		}

		private void InitRacks()
		{
			string[] basketDummies = mMatchProperties.GetStringArrayProperty( "BasketDumies" );
			string[] rackDummies = mMatchProperties.GetStringArrayProperty( "RackDummies" );

			string rackModelName = mMatchProperties.GetStringProperty( "RackModelName" );
			string rackCollModelName = mMatchProperties.GetStringProperty( "RackCollisionModelName" );

			float rackOffset = mMatchProperties.GetFloatProperty( "RackOffset" );

			float[] velocities = mMatchProperties.GetFloatArrayProperty( "BallShootVelocities" );
			float[] velocityBiasArray = mMatchProperties.GetFloatArrayProperty( "BallShootVelocityBias" );

			string[] netCollModels = new string[] { "Net1", "Net2" };
			// The rack dummies are split evenly between two baskets. For example, six dummies give
			// three racks per basket, and player 1 uses dummies 3 to 5. The velocity and bias
			// arrays are indexed the same way, so they need an entry for each rack dummy that is
			// used.
			int racksPerBasket = rackDummies.Length / 2;

			// Rack ball ids start at 101, and each rack takes a block of five.
			int firstEntityId = 101;

			for ( int n = 0; n < LocalPlayersCount; n++ ) 
			{
				CBasketPlayer player = GetLocalPlayer( n ) as CBasketPlayer;
				// Local players that are not CBasketPlayer get no racks.
				if ( player != null ) 
				{
					Matrix basketTransform = Matrix.Identity;
					string basketName = basketDummies[ n % basketDummies.Length ];

					// The return value is ignored here. If the bone is missing, basketTransform
					// stays identity and the basket position is the origin.
					GetSceneryModelBoneTransform( basketName, ref basketTransform );
					TVector3 basketPos = new TVector3( basketTransform.Translation );
					// Player n aims at Net1 or Net2 by n modulo 2.
					IBody targetNet = GetSceneryCollisionModel( netCollModels[ n % netCollModels.Length ] );

					for ( int m = 0; m < racksPerBasket; m++ )
					{
						Matrix rackTransform = Matrix.Identity;
						string rackName = rackDummies[ n * racksPerBasket + m ];

						// A rack whose dummy bone is missing is skipped and takes no id block.
						if ( GetSceneryModelBoneTransform( rackName, ref rackTransform ) ) 
						{
							TVector3 rackPos = new TVector3( rackTransform.Translation );
							bool arcadeMode = GameModeId == (int)EGameMode.Arcade || GameModeId == (int)EGameMode.SplitScreenArcade;
							// Player n gets the rippler whose id InitBaskets stored at index n.
							CNetRippler netRippler = Engine.Logic.API.World.GetEntityAs<CNetRippler>( mNetRipplerIds[ n ] );

							CRack rack = new CRack( rackModelName, rackCollModelName, rackPos, rackOffset, basketPos, firstEntityId, arcadeMode, targetNet, netRippler );
							rack.CameraDistance = mMatchProperties.GetFloatProperty( "RackCameraDistance" );
							rack.CameraHeight = mMatchProperties.GetFloatProperty( "RackCameraHeight" );
							rack.CameraPitch = new TAngle( mMatchProperties.GetFloatProperty( "RackCameraPitch" ) );
							rack.BallDistance = mMatchProperties.GetFloatProperty( "RackBallDistance" );
							rack.BallHeight = mMatchProperties.GetFloatProperty( "RackBallHeight" );
							rack.BallShootAngle = mMatchProperties.GetFloatProperty( "BallShootAngle" );
							rack.BallShootVelocity = velocities[ n * racksPerBasket + m ];
							rack.BallShootVelocityBias = velocityBiasArray[ n * racksPerBasket + m ];

							player.AddRack( rack );

							// Five ids per rack match the up to five balls that CRack creates from
							// its bone dummies.
							firstEntityId += 5;
						}
					}
				}
			}
		}

		private void InitBaskets()
		{
			// Ids are handed out in sequence: the ripplers get 202 and 203, and in arcade the
			// movers get 204 and 205.
			int firstEntityId = 202;

			// Create net models
			IEditableMesh net1Mesh = Engine.Graphics.API.SceneManager.CreateEditableMesh( "Net1", "models\\stadium\\net_material" );
			// Each net mesh is shared by its rippler and, in arcade, by the mover for the same
			// basket.
			IEditableMesh net2Mesh = Engine.Graphics.API.SceneManager.CreateEditableMesh( "Net2", "models\\stadium\\net_material" );

			// Net ripplers
			mNetRipplerIds[ 0 ] = firstEntityId;
			Engine.Logic.API.World.AddEntity( new CNetRippler( firstEntityId++, net1Mesh ) );
			mNetRipplerIds[ 1 ] = firstEntityId;
			Engine.Logic.API.World.AddEntity( new CNetRippler( firstEntityId++, net2Mesh ) );

			// Moving baskets exist only in the arcade modes. Each mover takes the rim model plus
			// the net mesh and the collision bodies of one basket.
			if ( GameModeId == (int)EGameMode.Arcade || GameModeId == (int)EGameMode.SplitScreenArcade ) 
			{
				IModel rim1 = GetSceneryModel( "Rim1" );
				IModel rim2 = GetSceneryModel( "Rim2" );
				IBody collModelRim1 = GetSceneryCollisionModel( "Rim1" );
				IBody collModelRim2 = GetSceneryCollisionModel( "Rim2" );
				IBody collModelNet1 = GetSceneryCollisionModel( "Net1" );
				IBody collModelNet2 = GetSceneryCollisionModel( "Net2" );

				float minSpeed = mMatchProperties.GetFloatProperty( "BasketMoveMinSpeed" );
				float maxSpeed = mMatchProperties.GetFloatProperty( "BasketMoveMaxSpeed" );
				float speedRate = mMatchProperties.GetFloatProperty( "BasketMoveSpeedRate" );
				float distance = mMatchProperties.GetFloatProperty( "BasketMoveDistance" );

				mBasketMoverIds[ 0 ] = firstEntityId;
				CBasketMover mover1 = new CBasketMover( firstEntityId++, rim1, net1Mesh, collModelRim1, collModelNet1, minSpeed, maxSpeed, speedRate, distance );
				mBasketMoverIds[ 1 ] = firstEntityId;
				CBasketMover mover2 = new CBasketMover( firstEntityId++, rim2, net2Mesh, collModelRim2, collModelNet2, minSpeed, maxSpeed, speedRate, distance );

				// The movers are added to the world only after both have been constructed and
				// their ids recorded.
				Engine.Logic.API.World.AddEntity( mover1 );
				Engine.Logic.API.World.AddEntity( mover2 );
			}
		}

		protected override void OnEnterPlayingState()
		{
			base.OnEnterPlayingState();

			// The movers run only during play. A null lookup is skipped, so an id with no entity
			// does nothing.
			if ( GameModeId == (int)EGameMode.Arcade || GameModeId == (int)EGameMode.SplitScreenArcade ) 
			{
				for ( int n = 0; n < mBasketMoverIds.Length; n++ ) 
				{
					CBasketMover mover = Engine.Logic.API.World.GetEntityAs<CBasketMover>( mBasketMoverIds[ n ] );
					if ( mover != null ) 
					{
						mover.Start();
					}
				}
			}
		}

		protected override void OnPeriodTimerUpdate( TTime periodTimer )
		{
			base.OnPeriodTimerUpdate( periodTimer );
		}

		protected override void OnEnterFinishingState()
		{
			// The buzzer plays just above the origin before the base finishing logic runs.
			Engine.Audio.API.SoundPlayer.PlaySound3D( "Buzzer", new TVector3( 0, 1, 0 ) );

			base.OnEnterFinishingState();
		}

		protected override void OnEnterResultsState()
		{
			// The movers are stopped before the base class moves on to results.
			if ( GameModeId == (int)EGameMode.Arcade || GameModeId == (int)EGameMode.SplitScreenArcade ) 
			{
				for ( int n = 0; n < mBasketMoverIds.Length; n++ ) 
				{
					CBasketMover mover = Engine.Logic.API.World.GetEntityAs<CBasketMover>( mBasketMoverIds[ n ] );
					if ( mover != null ) 
					{
						mover.Stop();
					}
				}
			}

			base.OnEnterResultsState();
		}

		protected override void Restart()
		{
			// The base restart runs first, then each mover is reset through its stored id.
			base.Restart();

			if ( GameModeId == (int)EGameMode.Arcade || GameModeId == (int)EGameMode.SplitScreenArcade ) 
			{
				for ( int n = 0; n < mBasketMoverIds.Length; n++ ) 
				{
					CBasketMover mover = Engine.Logic.API.World.GetEntityAs<CBasketMover>( mBasketMoverIds[ n ] );
					if ( mover != null ) 
					{
						mover.Restart();
					}
				}
			}
		}

		protected override bool ObjectiveAchieved
		{
			get
			{
				// Stays false outside the challenge modes. Inside them the loop stops at the first
				// player that has reached the target score.
				bool result = false;

				if ( GameModeId == (int)EGameMode.Challenge || GameModeId == (int)EGameMode.SplitScreenChallenge ) 
				{
					int playerCount = LocalPlayersCount;
					for ( int n = 0; n < playerCount && !result; n++ ) 
					{
						CBasketPlayer player = GetLocalPlayer( n ) as CBasketPlayer;
						result = player != null && player.TargetScoreReached;
					}
				}

				return result;
			}
		}

		#endregion
	}
}
