/*
 * Tests for local two-player play. They cover joining and leaving the lobby, the two-player menu
 * in the trial and full versions, per-player displays, cameras and controls in each mode, the
 * results dialog, and challenge stage progression. StartSplitScreen gets both players into a
 * match. Shoot comes from ClassicTests and makes the player score.
 */
using System.IO;
using Engine.Graphics.API;
using Xunit;
using static Basket.Tests.ClassicTests;

namespace Basket.Tests
{
    public class SplitScreenTests
    {
        /// <summary>Multiplayer, player two joins on pad 2, then the focused entry of the two-player menu.</summary>
        private static string StartSplitScreen( GameSession game, params string[] menuKeys )
        {
            // The output of all four calls is concatenated, so callers can check the whole
            // start-up. The last Wait gives it 1600 of game time.
            return game.Send( "Down", "Enter", "pad 2 A", "Enter" ) + game.Send( menuKeys ) + game.Send( "Enter" ) + game.Wait( 1600 );
        }

        [Fact]
        public void TheLobbyLetsASecondControllerJoinAndLeave()
        {
            using ( GameSession game = new GameSession() )
            {
                Assert.Contains( "open TwoPlayerLobby\ncamera Lobby on\nTwoPlayerLobby.Player1Name = Player1\nshow TwoPlayerLobby.Player1Name\n", game.Send( "Down", "Enter" ) );
                // Enter does nothing while only one player has joined. Pad 2 B does nothing before
                // pad 2 has joined.
                Assert.Equal( "", game.Send( "Enter", "pad 2 B" ) );
                // Pad 2 A joins player two, and the prompts flip so that player one is asked to
                // press A to go on.
                Assert.Equal( "TwoPlayerLobby.Player2Name = Player2\nshow TwoPlayerLobby.Player2Name\nshow TwoPlayerLobby.Player1PressA\nhide TwoPlayerLobby.Player2PressA\nshow TwoPlayerLobby.Player2PressB\n", game.Send( "pad 2 A" ) );
                // A third pad cannot join while two players are present.
                Assert.Equal( "", game.Send( "pad 3 A" ) );
                // Pad 2 B undoes each change the join made.
                Assert.Equal( "TwoPlayerLobby.Player2Name = \nhide TwoPlayerLobby.Player2Name\nhide TwoPlayerLobby.Player1PressA\nshow TwoPlayerLobby.Player2PressA\nhide TwoPlayerLobby.Player2PressB\n", game.Send( "pad 2 B" ) );
                // Once the slot is free, pad 3 can take it.
                Assert.Contains( "TwoPlayerLobby.Player2Name = Player3\n", game.Send( "pad 3 A" ) );
                Assert.Contains( "close TwoPlayerLobby\nopen LocalMultiplayerMenu", game.Send( "pad 1 A" ) );
            }
        }

        [Fact]
        public void TheTwoPlayerMenuGatesChallengeAndArcadeInTheTrialAndBackLetsPlayerTwoGo()
        {
            using ( GameSession game = new GameSession() )
            {
                string output = game.Send( "Down", "Enter", "pad 2 A", "Enter" );
                // Without fullVersion, Challenge and Arcade are listed as disabled.
                Assert.Contains( "open LocalMultiplayerMenu: [Classic] [Challenge (disabled)] [Arcade (disabled)]\nfocus Classic\nshow LocalMultiplayerMenu.ClassicHelp\n", output );
                // The keyboard and pad 2 both move the menu focus. Focusing Arcade also shows the
                // FullVersion notice.
                Assert.Contains( "focus Arcade\nshow LocalMultiplayerMenu.ArcadeHelp\nshow LocalMultiplayerMenu.FullVersion\n", game.Send( "Down", "pad 2 DPadDown" ) );
                // Enter on a disabled entry logs nothing.
                Assert.Equal( "", game.Send( "Enter" ) );
                // Pad 2 B returns to the lobby with player two removed, so the slot asks for A
                // again.
                output = game.Send( "pad 2 B" );
                Assert.Contains( "open TwoPlayerLobby", output );
                Assert.Contains( "show TwoPlayerLobby.Player2PressA", output );
                Assert.DoesNotContain( "Player2Name = Player2", output );
            }
        }

        [Theory]
        [InlineData( "Classic", "90" )]
        [InlineData( "Challenge", "40" )]
        [InlineData( "Arcade", "30" )]
        public void EachModePlaysTwoPlayersWithTheirOwnDisplaysCamerasAndControllers( string mode, string clock )
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                // An empty key list keeps Classic focused. One Down picks Challenge and two pick
                // Arcade, all enabled by fullVersion.
                string output = StartSplitScreen( game, mode == "Classic" ? new string[0] : mode == "Challenge" ? new[] { "Down" } : new[] { "Down", "Down" } );
                Assert.Contains( "open SplitScreen" + mode + "GameMode", output );
                Assert.Contains( "open PlayerDisplayLeft\n", output );
                Assert.Contains( "PlayerDisplayLeft.ProfilePicture = picture of Player1\nopen PlayerDisplayRight\n", output );
                Assert.Contains( "PlayerDisplayRight.ProfilePicture = picture of Player2\n", output );
                Assert.Contains( "camera Left on\ncamera Right on\n", output );
                // The clock starts at the mode's InlineData value: 90 for Classic, 40 for
                // Challenge and 30 for Arcade.
                Assert.Contains( "PlayerDisplayRight.TimeDigits = " + clock + "\n", output );

                // Pad 2 controls only the right player, and the later Space key controls only the
                // left one.
                output = game.Send( "pad 2 hold A" );
                Assert.Contains( "open PowerMeterWindowRight\n", output );
                Assert.DoesNotContain( "Left", output );
                output = game.Send( "hold Space" );
                Assert.Contains( "open PowerMeterWindowLeft\n", output );
                Assert.DoesNotContain( "Right", output );
                output = game.Send( "pad 2 release A" ) + game.Wait( 1000 );
                Assert.Contains( "close PowerMeterWindowRight\n", output );
                // Releasing pad 2 A ends only the right power meter, while the left one stays
                // open.
                Assert.DoesNotContain( "close PowerMeterWindowLeft", output );

                // Escape, Down, Enter leaves the match and turns both cameras off.
                Assert.Contains( "camera Left off\ncamera Right off\n", game.Send( "Escape", "Down", "Enter" ) );
                // The static multi-camera flag must be false again after the match closes.
                Assert.False( CameraManager.AllowMultipleCameras );
            }
        }

        [Fact]
        public void TheResultsShowBothPlayersAndMarkTheWinner()
        {
            using ( GameSession game = new GameSession() )
            {
                StartSplitScreen( game );
                string output = Shoot( game, 3 );
                // Pan -1 puts the sound on the left player's side. Three baskets at 3 points each
                // give a score of 9.
                Assert.Contains( "sound 3Points (volume 8, pan -1)\nPlayerDisplayLeft.ScoreDigits = 9\n", output );
                // 95000 of waiting runs past the 90-second Classic clock, so the match ends.
                output = game.Wait( 95000 );
                Assert.Contains( "show MatchResultsDialog.WinnerLeft\n", output );
                Assert.DoesNotContain( "WinnerRight", output );
                Assert.Contains( "MatchResultsDialog.Name1 = Player1\nMatchResultsDialog.Score1 =  Score         9\n", output );
                Assert.Contains( "show MatchResultsDialog.Name2\nMatchResultsDialog.Name2 = Player2\nshow MatchResultsDialog.Score2\nMatchResultsDialog.Score2 =  Score         0\n", output );
                // The pattern allows any lines between closing the mode and reopening the menu.
                Assert.Matches( "close SplitScreenClassicGameMode\n(.*\n)*open LocalMultiplayerMenu", game.Send( "Enter" ) );
            }
        }

        [Fact]
        public void ChallengeStageWinnersAddWinsAndTheNextStageOpensWithoutTouchingSavedProgress()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                StartSplitScreen( game, "Down" );
                // Five baskets reach the left player's target, and 40000 of waiting outlasts the
                // 40-second stage clock.
                string output = Shoot( game, 5 ) + game.Wait( 40000 );
                Assert.Contains( "show PlayerDisplayLeft.TargetReached\n", output );
                Assert.Contains( "show MatchResultsDialog.LevelCompleted\n", output );
                Assert.Contains( "MatchResultsDialog.Wins1 =  Wins          1\n", output );
                Assert.Contains( "MatchResultsDialog.Wins2 =  Wins          0\n", output );
                // The time left must fall between 20 and 39 seconds.
                Assert.Matches( "MatchResultsDialog.Time1 =  Time left    [23][0-9]s\n", output );

                output = game.Send( "Enter" ) + game.Wait( 1600 );
                Assert.Contains( "LoadingScreen.Description = Challenge stage 2:", output );
                // Wins carry over into stage 2, so the left player's count rises to 2.
                Assert.Contains( "MatchResultsDialog.Wins1 =  Wins          2\n", Shoot( game, 30 ) );
                // Split-screen stage wins must not write a Player1.profile.
                Assert.False( File.Exists( Path.Combine( game.SaveFolder, "Player1.profile" ) ) );
            }
        }
    }
}
