/*
 * Plays Challenge mode in the full version through GameSession and checks the target and period
 * display, a won stage, a stage lost on time, continuing and finishing the last stage. It also
 * checks CProfileData's save, load and score sum. A won stage saves progress into the Player1
 * profile and writes a scoreboard line before the next stage opens. Tests that need earlier
 * progress write it with SaveProgress inside one session, whose constructor points
 * BASKET_SAVE_FOLDER at its folder, then open a second session on that folder so the game reads it
 * at start. Shoot and Count come from ClassicTests.
 */
using System.IO;
using Engine;
using Xunit;
using static Basket.Tests.ClassicTests;

namespace Basket.Tests
{
    public class ChallengeTests
    {
        /// <summary>Single player, Challenge, then NewGame (or ContinueGame), through the countdown.</summary>
        private static string StartChallenge( GameSession game, bool continueGame = false )
        {
            // Enter, Down and Enter reach the Challenge menu. A plain Enter then picks NewGame,
            // and Down and Enter pick ContinueGame. The 1600 ms wait covers the countdown.
            return game.Send( "Enter", "Down", "Enter" ) + game.Send( continueGame ? new[] { "Down", "Enter" } : new[] { "Enter" } ) + game.Wait( 1600 );
        }

        private static CProfileData SavedProfile()
        {
            CProfileData profile = new CProfileData( "Player1" );
            // Reads the profile back from disk, so the checks see what the game saved rather than
            // an object in memory.
            profile.Load();
            return profile;
        }

        private static void SaveProgress( int stage )
        {
            CProfileData profile = new CProfileData( "Player1" ) { MatchCount = 3, ChallengeModeStage = stage };
            for ( int i = 0; i < stage; i++ )
            {
                // Only indices below the stage are stored, each with 18 points and 20000 ms left,
                // so stage index `stage` itself has no result.
                profile.StoreMatchResult( i, 18, new TTime( 20000 ) );
            }
            profile.Save();
        }

        [Fact]
        public void TheDisplayShowsTheTargetAndTheClockCountsDownThePeriod()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                string output = StartChallenge( game );
                // Stage 1 opens with a target of 15 points and a 40 s period.
                Assert.Contains( "show PlayerDisplay.TargetBackground\nshow PlayerDisplay.Target\nPlayerDisplay.TargetDigits = 15\n", output );
                Assert.Contains( "PlayerDisplay.TimeDigits = 40\n", output );
                Assert.Contains( "PlayerDisplay.TimeDigits = 38\n", game.Wait( 2000 ) );
            }
        }

        [Fact]
        public void ReachingTheTargetEndsTheStageSavesProgressAndOpensTheNextStage()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                StartChallenge( game );
                // Five straight shots from one rack give 3 + 3 + 3 + 3 + 6 = 18, which passes the
                // target of 15 before time runs out.
                string output = Shoot( game, 5 );
                Assert.Contains( "PlayerDisplay.ScoreDigits = 18\n", output );
                Assert.Contains( "show PlayerDisplay.TargetReached\nsound TargetReached (volume 8)\n", output );
                Assert.Contains( "sound Buzzer", output );
                Assert.DoesNotContain( "TimeUp", output );

                output += game.Wait( 2000 );
                Assert.Contains( "show MatchResultsDialog.LevelCompleted\n", output );
                Assert.DoesNotContain( "GameOver", output );
                // About 8 s of shooting leaves between 30 and 39 s on the 40 s clock.
                Assert.Matches( "MatchResultsDialog.Time1 =  Time left    3[0-9]s\n", output );
                Assert.Contains( "sound WellDone", output );

                output = game.Send( "Enter" );
                CProfileData profile = SavedProfile();
                Assert.Equal( 1, profile.ChallengeModeStage );
                // Published before the stage advanced, so without the next stage's 1000.
                Assert.Contains( "local\t2\t0\tPlayer1\t" + ( profile.ComputeChallengeScore() - 1000 ), File.ReadAllText( Path.Combine( game.SaveFolder, "scoreboards.txt" ) ) );
                // For each stage index i from 0 to ChallengeModeStage, the sum adds score + 1000 ×
                // i + ms left / 100. Here that gives 18 + (300 to 400) for stage 0, plus 1000 for
                // the reached, unplayed stage 1.
                Assert.InRange( profile.ComputeChallengeScore(), 18 + 1000 + 300, 18 + 1000 + 400 );

                Assert.Contains( "close ChallengeGameMode\n", output );
                // Stage 2 raises the target to 33 points in 45 seconds.
                Assert.Contains( "LoadingScreen.Description = Challenge stage 2: score 33 points in 45 seconds.\n", output );
                Assert.Contains( "PlayerDisplay.TargetDigits = 33\n", output );
                Assert.Matches( "close SinglePlayerMenu\nopen ChallengeGameMode\n", output );
            }
        }

        [Fact]
        public void RunningOutOfTimeLosesTheStageAndKeepsTheSavedProgress()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                SaveProgress( 2 );
                using ( GameSession again = new GameSession( true, game.SaveFolder ) )
                {
                    // The two final Enters pick NewGame and, as MenuTests shows, confirm the
                    // overwrite dialog, so stage 1 starts over saved progress at stage 2.
                    again.Send( "Enter", "Down", "Enter", "Enter", "Enter" );
                    again.Wait( 1600 );
                    // Two shots score 6, short of the target of 15, and 40 s lets the period run
                    // out.
                    string output = Shoot( again, 2 ) + again.Wait( 40000 );
                    Assert.Contains( "show PlayerDisplay.TimeUp\nsound TimeUp (volume 8)\n", output );
                    Assert.Contains( "show MatchResultsDialog.GameOver\n", output );
                    Assert.Contains( "MatchResultsDialog.Time1 =  Time left     0s\n", output );
                    Assert.Contains( "sound KeepTrying", output );
                    Assert.Matches( "close ChallengeGameMode\n(.*\n)*open SinglePlayerMenu", again.Send( "Enter" ) );
                    // The loss leaves the saved stage at 2.
                    Assert.Equal( 2, SavedProfile().ChallengeModeStage );
                }
            }
        }

        [Fact]
        public void SavedProgressLoadsAtTheNextStartAndContinueOpensTheLastUnlockedStage()
        {
            // The folder outlives the first session: Dispose stops the game but leaves the
            // temporary folder in place.
            string folder;
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                StartChallenge( game );
                Shoot( game, 5 );
                game.Wait( 2000 );
                game.Send( "Enter" );
                folder = game.SaveFolder;
            }
            using ( GameSession again = new GameSession( true, folder ) )
            {
                string output = StartChallenge( again, continueGame: true );
                // Saved progress enables ContinueGame, which picks up at stage 2.
                Assert.Contains( "open ChallengeMenu: [NewGame] [ContinueGame]\n", output );
                Assert.Contains( "LoadingScreen.Description = Challenge stage 2:", output );
            }
        }

        [Fact]
        public void WinningTheLastStageCompletesAllLevelsAndReturnsToTheMenu()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                // Stage index 2 is the third stage, and the test expects it to be the last one.
                SaveProgress( 2 );
                using ( GameSession again = new GameSession( true, game.SaveFolder ) )
                {
                    string output = StartChallenge( again, continueGame: true );
                    Assert.Contains( "Challenge stage 3:", output );
                    // Twenty shots are enough to reach the stage 3 target.
                    output = Shoot( again, 20 ) + again.Wait( 2000 );
                    Assert.Contains( "show PlayerDisplay.TargetReached", output );
                    Assert.Contains( "show MatchResultsDialog.AllLevelsCompleted\n", output );
                    Assert.DoesNotContain( "show MatchResultsDialog.LevelCompleted", output );
                    Assert.Matches( "close ChallengeGameMode\n(.*\n)*open SinglePlayerMenu", again.Send( "Enter" ) );
                    // Winning the last stage leaves the saved stage at 2, since there is none
                    // after it.
                    Assert.Equal( 2, SavedProfile().ChallengeModeStage );
                }
            }
        }

        [Fact]
        public void AProfileRoundTripsWithAndWithoutChallengeResults()
        {
            using ( GameSession game = new GameSession() )
            {
                new CProfileData( "Player1" ).Save();
                CProfileData empty = SavedProfile();
                Assert.Equal( 0, empty.MatchCount );
                Assert.False( empty.ChallengeProgressSaved() );

                SaveProgress( 2 );
                CProfileData saved = SavedProfile();
                Assert.Equal( 3, saved.MatchCount );
                Assert.Equal( 2, saved.ChallengeModeStage );
                // Stage indices 0 and 1 each hold 18 points with 20 s left, which adds 200. Index
                // 1 adds its 1000, and the empty index 2 adds only its 2000.
                Assert.Equal( ( 18 + 200 ) + ( 18 + 1000 + 200 ) + 2000, saved.ComputeChallengeScore() );
            }
        }

        [Fact]
        public void ChallengeScoreAndSavedProgressCountOnlyTheReachedStages()
        {
            CProfileData profile = new CProfileData( "Player1" ) { MatchCount = 3 };
            Assert.False( profile.ChallengeProgressSaved() );
            profile.StoreMatchResult( 1, 30, new TTime( 5000 ) );
            // A result stored above the reached stage does not count as saved progress.
            Assert.False( profile.ChallengeProgressSaved() );
            Assert.Equal( 0, profile.ComputeChallengeScore() );

            profile.ChallengeModeStage = 1;
            profile.StoreMatchResult( 0, 18, new TTime( 20000 ) );
            profile.StoreMatchResult( 2, 60, new TTime( 3000 ) );
            profile.StoreMatchResult( 3, 99, new TTime( 3000 ) );
            Assert.True( profile.ChallengeProgressSaved() );
            // With the stage at 1, only indices 0 and 1 count: 218 + (30 + 1000 + 50) = 1298. The
            // results at 2 and 3 are ignored.
            Assert.Equal( ( 18 + 200 ) + ( 30 + 1000 + 50 ), profile.ComputeChallengeScore() );
        }
    }
}
