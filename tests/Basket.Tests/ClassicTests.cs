/*
 * Plays Classic mode, five racks of five balls against a 90 s clock, through GameSession. It
 * checks the printed UI and sound lines, the camera placement and glide, scoring and accuracy, the
 * net's deformation, camera switching, time up and pause. It holds the StartClassic, Shoot and
 * Count helpers that ArcadeTests and ChallengeTests import with using static. Some checks read
 * live state: balls by entity id from 101, the net rippler at 202, the "Main" camera through
 * CameraManager, and private fields through reflection.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Engine;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Logic.API;
using Microsoft.Xna.Framework;
using Xunit;

namespace Basket.Tests
{
    public class ClassicTests
    {
        /// <summary>Single player, Classic, through the countdown until play starts.</summary>
        internal static string StartClassic( GameSession game )
        {
            // Enter opens the single player menu and Enter picks the focused Classic. The 1600 ms
            // wait lets the Ready/Go countdown finish.
            return game.Send( "Enter", "Enter" ) + game.Wait( 1600 );
        }

        /// <summary>Shoots straight, then waits for the ball to come down.</summary>
        internal static string Shoot( GameSession game, int shots )
        {
            string output = "";
            for ( int n = 0; n < shots; n++ )
            {
                // 1600 ms per straight shot lets the ball drop and the next ball come up. For
                // example, 34 shots take 54.4 s, well inside the 90 s clock.
                output += game.Send( "Up" ) + game.Wait( 1600 );
            }
            return output;
        }

        internal static int Count( string text, string line )
        {
            // The ^ and $ anchors with Multiline count whole lines only. Regex.Escape makes the
            // dots and the parentheses in "(volume 8)" literal.
            return Regex.Matches( text, "^" + Regex.Escape( line ) + "$", RegexOptions.Multiline ).Count;
        }

        [Fact]
        public void OpensTheLoadingScreenThenTheCountdownAndPlaysOnGo()
        {
            using ( GameSession game = new GameSession() )
            {
                // An Up sent 1000 ms into the countdown comes before Go, so nothing may fire.
                string output = game.Send( "Enter", "Enter" ) + game.Wait( 1000 ) + game.Send( "Up" );
                Assert.Contains( "open LoadingScreen\nLoadingScreen.Description = Classic: five racks", output );
                Assert.Contains( "close LoadingScreen\nopen PlayerDisplay\nPlayerDisplay.ScoreDigits = 0\nPlayerDisplay.TimeDigits = 0\n", output );
                Assert.Contains( "open CountdownWindow\nshow CountdownWindow.Ready\nsound Ready (volume 8)\n", output );
                Assert.DoesNotContain( "Go", output );
                // Nothing prints between 1000 and 1400 ms, so Go falls between 1400 and 1600 ms.
                Assert.Equal( "", game.Wait( 400 ) );
                output = game.Wait( 200 );
                Assert.Contains( "hide CountdownWindow.Ready\nshow CountdownWindow.Go\nsound Go (volume 8)\nPlayerDisplay.TimeDigits = 90\n", output );
                // A shot after Go narrows the field of view from 45 to 22.5 within 900 ms.
                Assert.Contains( "camera Main field of view 22.5", game.Send( "Up" ) + game.Wait( 900 ) );
            }
        }

        [Fact]
        public void TheCameraStandsBehindTheRackFacingTheBasketWithTheBallInFront()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                Vector3 rack = new Vector3( -8.447f, 0, -5.796f );
                // The basket stands at (-10, 0, 0), and this is the flat unit direction from the
                // first rack toward it.
                Vector3 toBasket = Vector3.Normalize( new Vector3( -10, 0, 0 ) - rack );
                IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( "Main" );
                Assert.True( camera.Enabled );
                // The camera stands one unit behind the rack, away from the basket, and 1.6 up, to
                // three decimals.
                Assert.Equal( 0, Vector3.Distance( rack - toBasket + new Vector3( 0, 1.6f, 0 ), camera.Position.ToXnaVector3() ), 3 );
                Vector3 look = camera.LookAtVector.ToXnaVector3();
                // Y is dropped from the look vector so any downward tilt is ignored, and only the
                // heading must point at the basket.
                Assert.Equal( 1, Vector3.Dot( Vector3.Normalize( new Vector3( look.X, 0, look.Z ) ), toBasket ), 3 );

                CBasketBall first = World.GetEntityAs<CBasketBall>( 101 );
                Vector3 ahead = first.Position.ToXnaVector3() - camera.Position.ToXnaVector3();
                // The first ball sits 0.6 to 0.8 in front of the camera along the line to the
                // basket.
                Assert.InRange( Vector3.Dot( ahead, toBasket ), 0.6f, 0.8f );
                Assert.False( first.IsBonusBall );
                Assert.True( World.GetEntityAs<CBasketBall>( 105 ).IsBonusBall );
                // Ids 101 to 125 cover the 25 balls. Ball 105, the fifth of the first rack, is the
                // bonus ball, and id 126 holds nothing.
                Assert.Null( World.GetEntityAs<CBasketBall>( 126 ) );
            }
        }

        [Fact]
        public void StraightShotsFromEveryRackGoInAndTheRoundEndsWithTheResults()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                string output = Shoot( game, 34 );
                Assert.Equal( 20, Count( output, "show PlayerDisplay.3Points" ) );
                Assert.Equal( 5, Count( output, "show PlayerDisplay.6Points" ) );
                Assert.Equal( 25, Count( output, "sound ImpactNet (volume 8)" ) );
                // 20 plain balls at 3 points and 5 bonus balls at 6 points give 60 + 30 = 90.
                Assert.Contains( "PlayerDisplay.ScoreDigits = 90\n", output );
                // The parentheses are escaped by hand here because Matches takes a pattern.
                Assert.Matches( "show PlayerDisplay.RoundComplete\nsound RoundComplete \\(volume 8\\)\nsound Buzzer", output );

                output = game.Wait( 2000 );
                Assert.Contains( "open MatchResultsDialog\nMatchResultsDialog.Description = Classic: five racks", output );
                Assert.Contains( "MatchResultsDialog.Name1 = Player1\nMatchResultsDialog.Score1 =  Score        90\nMatchResultsDialog.Percent1 =  Accuracy    100%\nsound WellDone", output );
                // Classic results show no time line.
                Assert.DoesNotContain( "Time1", output );
                Assert.Contains( "local\t1\t0\tPlayer1\t90", System.IO.File.ReadAllText( System.IO.Path.Combine( game.SaveFolder, "scoreboards.txt" ) ) );
                // Enter closes the results, then the mode, then reopens the single player menu,
                // with any lines allowed in between.
                Assert.Matches( "close MatchResultsDialog\n(.*\n)*close ClassicGameMode\n(.*\n)*open SinglePlayerMenu", game.Send( "Enter" ) );
            }
        }

        [Fact]
        public void PowerShotsOffThePerfectPowerMissAndCountInTheAccuracy()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                // Released at once: hardly any power.
                string output = game.Send( "hold Space" );
                Assert.Contains( "open PowerMeterWindow", output );
                output += game.Send( "release Space" ) + game.Wait( 1600 );
                // Held until the bar is full.
                output += game.Send( "hold Space" ) + game.Wait( 1920 ) + game.Send( "release Space" ) + game.Wait( 1600 );
                // Both power shots opened and closed the meter, and neither changed the score.
                Assert.Equal( 2, Count( output, "close PowerMeterWindow" ) );
                Assert.DoesNotContain( "ScoreDigits", output );

                output = Shoot( game, 32 ) + game.Wait( 2000 );
                // The two missed balls were the first two plain balls of rack one, so 90 − 6 = 84.
                // 23 baskets out of 25 balls gives 92%.
                Assert.Contains( "MatchResultsDialog.Score1 =  Score        84", output );
                Assert.Contains( "MatchResultsDialog.Percent1 =  Accuracy     92%", output );
            }
        }

        [Fact]
        public void TheNetsLowVerticesMoveOutRoundTheBallAndEaseBack()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                CEditableMesh net = (CEditableMesh)typeof( CNetRippler ).GetField( "mMesh", BindingFlags.NonPublic | BindingFlags.Instance )
                                                   .GetValue( World.GetEntityAs<CNetRippler>( 202 ) );
                // Keeps, for each vertex, the largest distance seen between its source and
                // committed positions.
                float[] moved = new float[net.SourceVertices.Length];
                game.Send( "Up" );
                // 100 frames of 20 ms follow the ball for 2 s after the shot.
                for ( int frame = 0; frame < 100; frame++ )
                {
                    game.Send( "wait 20" );
                    for ( int i = 0; i < moved.Length; i++ )
                    {
                        moved[i] = System.Math.Max( moved[i], Vector3.Distance( net.SourceVertices[i].Position, net.CommittedVertices[i].Position ) );
                    }
                }
                // The first eight vertices never move, while at least one later vertex moves more
                // than 0.01.
                Assert.All( moved.Take( 8 ), m => Assert.Equal( 0, m ) );
                Assert.Contains( moved.Skip( 8 ), m => m > 0.01f );
                game.Wait( 1000 );
                // One more second later, every committed vertex is back on its source position to
                // three decimals.
                Assert.All( net.SourceVertices.Zip( net.CommittedVertices ), v => Assert.Equal( 0, Vector3.Distance( v.First.Position, v.Second.Position ), 3 ) );
            }
        }

        [Fact]
        public void TheCameraZoomsOnTheBallGlidesToTheNextRackAndTabOrPadYSwitchesCameras()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                string output = game.Send( "Up" ) + game.Wait( 900 );
                // The zoom to 22.5 is the last line printed 900 ms after the shot, and 700 ms
                // later the view returns to 45.
                Assert.EndsWith( "camera Main field of view 22.5\n", output );
                Assert.Contains( "camera Main field of view 45\n", game.Wait( 700 ) );

                // Four more shots use up the first rack, after which the camera heads to rack two.
                Shoot( game, 4 );
                IFreeCamera camera = CameraManager.GetCamera<IFreeCamera>( "Main" );
                Vector3 first = camera.Position.ToXnaVector3();
                game.Wait( 1000 );
                Vector3 halfway = camera.Position.ToXnaVector3();
                game.Wait( 1100 );
                Vector3 second = camera.Position.ToXnaVector3();
                Vector3 rack2 = new Vector3( -5.404f, 0, -3.857f );
                // After 2.1 s the camera sits in the same pose at rack two: one unit behind it,
                // away from the basket, and 1.6 up.
                Assert.Equal( 0, Vector3.Distance( second, rack2 - Vector3.Normalize( new Vector3( -10, 0, 0 ) - rack2 ) + new Vector3( 0, 1.6f, 0 ) ), 3 );
                // The 1 s sample lies strictly between the ends, at least 0.1 from each, so the
                // camera glides rather than jumps.
                Assert.InRange( Vector3.Distance( first, halfway ), 0.1f, Vector3.Distance( first, second ) - 0.1f );

                // Tab swaps the Main and Side cameras each time, and pad 1 Y does the same.
                Assert.Equal( "camera Main off\ncamera Side on\n", game.Send( "Tab" ) );
                Assert.Equal( "camera Side off\ncamera Main on\n", game.Send( "Tab" ) );
                Assert.Equal( "camera Main off\ncamera Side on\n", game.Send( "pad 1 Y" ) );
            }
        }

        [Fact]
        public void WhenThePeriodRunsOutTimeUpShows()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                string output = game.Wait( 90000 );
                // The clock passes 1 and then 0 before TimeUp and the buzzer.
                Assert.Contains( "PlayerDisplay.TimeDigits = 1\nPlayerDisplay.TimeDigits = 0\nshow PlayerDisplay.TimeUp\nsound TimeUp (volume 8)\nsound Buzzer", output );
                // With no ball shot, the round is never completed.
                Assert.DoesNotContain( "RoundComplete", output );
                Assert.Contains( "MatchResultsDialog.Score1 =  Score         0", game.Wait( 2100 ) );
            }
        }

        [Fact]
        public void PauseFreezesTheMatchAndOffersRestartAndQuit()
        {
            using ( GameSession game = new GameSession() )
            {
                StartClassic( game );
                Shoot( game, 1 );
                game.Wait( 700 );
                Assert.Contains( "open PauseMenu: [Restart] [Quit]\nfocus Restart\n", game.Send( "Escape" ) );
                // While paused, 3 s of waiting and an Up print nothing.
                Assert.Equal( "", game.Wait( 3000 ) + game.Send( "Up" ) );
                string output = game.Send( "Escape" ) + game.Wait( 1000 );
                Assert.Contains( "close PauseMenu", output );
                // Escape closes the menu and the clock prints again.
                Assert.Contains( "TimeDigits", output );

                // pad 1 Start pauses like Escape, and Enter picks the focused Restart, which
                // resets the score to 0.
                output = game.Send( "pad 1 Start", "Enter" );
                Assert.Contains( "PlayerDisplay.ScoreDigits = 0\n", output );
                Assert.Contains( "close PauseMenu\n", output );
                output = game.Wait( 1600 );
                // Restart runs the countdown again and sets the clock back to 90.
                Assert.Contains( "show CountdownWindow.Go\nsound Go (volume 8)\nPlayerDisplay.TimeDigits = 90\n", output );
                Assert.Contains( "PlayerDisplay.ScoreDigits = 3\n", Shoot( game, 1 ) );

                output = game.Send( "Escape", "Down", "Enter" );
                // The trailing $ requires closing PauseMenu to be the last line printed.
                Assert.Matches( "close ClassicGameMode\n(.*\n)*open SinglePlayerMenu(.*\n)*close PauseMenu\n$", output );
            }
        }
    }
}
