/*
 * Checks menu behaviour through the lines GameSession collects. Each menu prints "open Name:
 * [Item] …", with "(disabled)" on items that cannot be picked, and then "focus Item" after each
 * move. The tests cover the main menu in trial and full versions, unknown commands, the Unlock
 * purchase flow, gating of Challenge and the Arcade trial dialog, Back from each menu, the
 * overwrite prompt for Challenge and the crash screen when input fails.
 */
using System.IO;
using Engine;
using Xunit;

namespace Basket.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartsAtTheMainMenuWithUnlockInTheTrialAndSkipsUnknownCommands()
        {
            using ( GameSession game = new GameSession() )
            {
                Assert.StartsWith( "open MainMenu: [SinglePlayer] [Multiplayer] [Options] [ScoreBoards] [Unlock]\nfocus SinglePlayer\n", game.Start );
                // Each unknown command prints one line and is skipped, so the Down after them
                // still moves focus.
                Assert.Equal( "unknown command: jump\nunknown command: pad 9 A\nfocus Multiplayer\n", game.Send( "jump", "pad 9 A", "Down" ) );
            }
        }

        [Fact]
        public void UnlockShowsTheMarketplaceAndConfirmsOnceTheFullVersionAppears()
        {
            using ( GameSession game = new GameSession() )
            {
                // Four Downs reach Unlock, the fifth item.
                Assert.Contains( "marketplace shown for player One", game.Send( "Down", "Down", "Down", "Down", "Enter" ) );
                // While the flag still says trial, no confirmation appears.
                Assert.DoesNotContain( "PurchaseConfirmationDialog", game.Wait( 1000 ) );

                // Setting the flag in the middle of a session stands in for the purchase going
                // through, and Dispose sets it back to true.
                CPlatform.IsDemoVersion = false;
                string output = game.Wait( 600 );
                // Within 600 ms the menu hides Unlock, moves focus back to SinglePlayer and
                // confirms.
                Assert.Contains( "hide MainMenu.Unlock\nfocus SinglePlayer\nopen PurchaseConfirmationDialog", output );
            }
        }

        [Fact]
        public void TheFullVersionHasNoUnlockAndAnEnabledChallenge()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                Assert.Contains( "open MainMenu: [SinglePlayer] [Multiplayer] [Options] [ScoreBoards]\n", game.Start );
                string output = game.Send( "Enter", "Down" );
                Assert.Contains( "open SinglePlayerMenu: [Classic] [Challenge] [Arcade]", output );
                Assert.DoesNotContain( "FullVersion", output );
                // A fresh save folder has no progress, so ContinueGame is disabled.
                Assert.Contains( "open ChallengeMenu: [NewGame] [ContinueGame (disabled)]", game.Send( "Enter" ) );
            }
        }

        [Fact]
        public void SinglePlayerMenuShowsHelpAndGatesChallengeInTheTrial()
        {
            using ( GameSession game = new GameSession() )
            {
                Assert.Contains( "open SinglePlayerMenu: [Classic] [Challenge (disabled)] [Arcade]\nfocus Classic\nshow SinglePlayerMenu.ClassicHelp", game.Send( "Enter" ) );
                Assert.Equal( "hide SinglePlayerMenu.ClassicHelp\nfocus Challenge\nshow SinglePlayerMenu.ChallengeHelp\nshow SinglePlayerMenu.FullVersion\n", game.Send( "Down" ) );
                // Picking the disabled Challenge, by keyboard or pad, prints nothing.
                Assert.Equal( "", game.Send( "Enter", "pad 1 A" ) );
                string output = game.Send( "Down", "Enter" );
                Assert.Contains( "open ArcadeTrialRestrictionsDialog", output );
                Assert.Contains( "close SinglePlayerMenu\nopen ArcadeGameMode", output );
                // The countdown waits until the trial dialog is closed.
                Assert.DoesNotContain( "CountdownWindow", game.Wait( 500 ) );
                Assert.Contains( "close ArcadeTrialRestrictionsDialog\ncamera Main on\nopen CountdownWindow", game.Send( "Enter" ) );
            }
        }

        [Fact]
        public void ClassicOpensItsGameModeFromData()
        {
            using ( GameSession game = new GameSession() )
            {
                Assert.Contains( "close SinglePlayerMenu\nopen ClassicGameMode\nopen LoadingScreen", game.Send( "Enter", "Enter" ) );
            }
        }

        [Fact]
        public void BackReturnsEveryMenuToItsParent()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                // The Down counts below assume each return to MainMenu focuses SinglePlayer again:
                // two Downs reach Options, three reach ScoreBoards and one reaches Multiplayer.
                Assert.Matches( "close ChallengeMenu\n(.*\n)*open SinglePlayerMenu", game.Send( "Enter", "Down", "Enter", "Escape" ) );
                // pad 1 B goes back like Escape.
                Assert.Matches( "close SinglePlayerMenu\n(.*\n)*open MainMenu", game.Send( "pad 1 B" ) );
                Assert.Matches( "close OptionsScreen\n(.*\n)*open MainMenu", game.Send( "Down", "Down", "Enter", "Escape" ) );
                Assert.Matches( "close ScoreBoardScreen\n(.*\n)*open MainMenu", game.Send( "Down", "Down", "Down", "Enter", "Escape" ) );
                Assert.Matches( "close TwoPlayerLobby\n(.*\n)*open MainMenu", game.Send( "Down", "Enter", "Escape" ) );
                Assert.Matches( "close LocalMultiplayerMenu\n(.*\n)*open TwoPlayerLobby", game.Send( "Down", "Enter", "pad 2 A", "Enter", "Escape" ) );
            }
        }

        [Fact]
        public void NewChallengeAsksBeforeOverwritingSavedProgress()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                CProfileData profile = new CProfileData( "Player1" ) { MatchCount = 3 };
                profile.StoreMatchResult( 0, 18, new TTime( 20000 ) );
                // A result stored for stage index 0 is enough to enable ContinueGame and trigger
                // the overwrite prompt.
                profile.Save();
                using ( GameSession again = new GameSession( true, game.SaveFolder ) )
                {
                    Assert.Contains( "open ChallengeMenu: [NewGame] [ContinueGame]", again.Send( "Enter", "Down", "Enter" ) );
                    Assert.Contains( "open OverwriteSavedGameDialog", again.Send( "Enter" ) );
                    // Escape cancels the prompt and leaves the menu open with nothing else
                    // printed.
                    Assert.Equal( "close OverwriteSavedGameDialog\n", again.Send( "Escape" ) );
                    // Enter reopens the prompt and a second Enter confirms, starting over at stage
                    // 1.
                    string output = again.Send( "Enter", "Enter" );
                    Assert.Contains( "close ChallengeMenu\nopen ChallengeGameMode", output );
                    Assert.Contains( "Description = Challenge stage 1:", output );
                }
            }
        }

        [Fact]
        public void AnExceptionThatEscapesTheGameShowsTheCrashScreen()
        {
            using ( GameSession game = new GameSession() )
            {
                // Fail makes ReadLine throw an IOException, and the game shows the exception text
                // on the crash screen.
                Assert.StartsWith( "crash screen for player One: System.IO.IOException: input lost", game.Fail() );
            }
        }
    }
}
