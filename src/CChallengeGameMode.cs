/*
 * Runs challenge mode as a sequence of matches, of which only the first mUnlockedLevels can be
 * reached. On a single screen, progress comes from controller 0's profile data: ChallengeModeStage
 * plus one stages are unlocked, and the profile is saved after each finished match. Split-screen
 * leaves the profile alone. QuitMatch reads the result before the base quits, then moves on a
 * stage and reopens this layer, so OnOpen resumes at the right match.
 */
using Microsoft.Xna.Framework;
using Engine;
using Engine.Common;
using Engine.Gui;
using Engine.Input;

namespace Basket
{
	public class CChallengeGameMode : CBasketGameMode
	{
		#region Inner Types

		public class COpenParams
		{
			public bool SelectFirstMatch { get; set; }
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Number of unlocked stages, starting at 1. UnlockedMatchCount exposes it, and the last
		/// playable match index is this value minus one.
		/// </summary>
		private int mUnlockedLevels;

		#endregion

		#region Construction

		public CChallengeGameMode( CLayerParams param ) : base( param )
		{
			ParentMenuName = "SinglePlayerMenu";
			mUnlockedLevels = 1;
		}

		#endregion

		#region Public Properties

		public override int UnlockedMatchCount
		{
			get
			{
				return mUnlockedLevels;
			}
		}

		#endregion

		#region Private Methods

		private CProfileData GetProfileData()
		{
			return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>( 0 );
		}
		#endregion

		#region Layer Overrides

		protected override void OnOpen( object param )
		{
			COpenParams openParams = param as COpenParams;

			if ( IsSplitScreen )
			{
				// Missing open parameters count as a request to start from the first match.
				if ( openParams == null || openParams.SelectFirstMatch )
				{
					SelectMatch( 0 );
				}
			}
			else
			{
				CProfileData profileData = GetProfileData();

				// Save match count in profile
				if ( profileData != null && profileData.MatchCount == 0 )
				{
					profileData.MatchCount = MatchCount;
				}

				if ( openParams != null && openParams.SelectFirstMatch )
				{// Start from the first stage
					mUnlockedLevels = 1;
					SelectMatch( 0 );
				}
				else
				{
					// Open at the last played/unlocked level

					if ( profileData != null )
					{
						// For example, a saved stage of 2 gives 3 unlocked levels, and
						// SelectMatch(2) below opens the furthest stage.
						mUnlockedLevels = profileData.ChallengeModeStage + 1;
					}

					SelectMatch( UnlockedMatchCount - 1 );
				}
			}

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

		public override void QuitMatch( bool closingAllLayers )
		{
			// Both values are read before base.QuitMatch runs, so the decision uses the match
			// state as it was at quit time.
			bool finished = MatchFinished;
			bool achieved = finished && MatchObjectiveAchieved;

			base.QuitMatch( closingAllLayers );

			if ( finished )
			{
				if ( achieved )
				{
					bool advanced = AdvanceToNextLevel();

					if ( !closingAllLayers )
					{
						// Play next level
						if ( advanced )
						{
							// The parent menu is closed and this layer is reopened with
							// SelectFirstMatch false. On a single screen OnOpen then reloads the
							// stage from the profile and opens the furthest unlocked stage. In
							// split-screen no match is selected, so the index MoveToNextMatch set
							// is kept.
							Engine.Gui.API.LayerManager.CloseLayer( ParentMenuName );
							Engine.Gui.API.LayerManager.OpenLayer( this, new COpenParams { SelectFirstMatch = false } );
						}
					}
				}

				// Save profile
				if ( !IsSplitScreen )
				{
					CProfileData profileData = GetProfileData();
					if ( profileData != null )
					{
						profileData.Save();
					}
				}
			}
		}

		private bool AdvanceToNextLevel()
		{
			// Returns false on the last match. With MatchCount 5, index 4 does not advance.
			bool result = CurrentMatchIndex < MatchCount - 1;

			if ( result )
			{
				MoveToNextMatch();

				// Progress is raised only when a new stage is reached. For example, with 2
				// unlocked and match 1 won, the index becomes 2, so unlocked becomes 3 and the
				// stored stage becomes 2.
				if ( !IsSplitScreen && CurrentMatchIndex >= mUnlockedLevels )
				{// Save progress
					mUnlockedLevels = CurrentMatchIndex + 1;

					CProfileData profileData = GetProfileData();
					if ( profileData != null )
					{
						profileData.ChallengeModeStage = CurrentMatchIndex;
					}
				}
			}

			return result;
		}

		#endregion
	}
}
