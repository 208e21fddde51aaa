/*
 * Drives Arcade mode through a GameSession, which types console commands such as "Enter", "Up" and
 * "wait N" into the running game and returns what it printed. The tests check that text, and also
 * live state read through World lookups, the "Main" camera and private fields got by reflection.
 * They cover the 30 s clock, the sliding net, ball reuse, scoring against the moving basket in
 * full and trial versions, and a direct check of CBasketMover's turnaround and speed clamp. Shots
 * must follow StartArcade so they land after the countdown.
 */
using System.Linq;
using System.Reflection;
using Engine;
using Engine.Graphics.API;
using Engine.Logic.API;
using Engine.Physics;
using Xunit;
using static Basket.Tests.ClassicTests;

namespace Basket.Tests
{
    public class ArcadeTests
    {
        /// <summary>Single player, Arcade (past the trial's dialog), through the countdown.</summary>
        private static string StartArcade( GameSession game )
        {
            // The 1600 ms wait covers the countdown: ClassicTests shows Go printed between 1400
            // and 1600 ms after the mode opens.
            return game.Send( "Enter", "Down", "Down", "Enter", "Enter" ) + game.Wait( 1600 );
        }

        /// <summary>Straight shots timed so that four of them meet the moving basket within the 30 s.</summary>
        private static string ShootAtTheMovingBasket( GameSession game, int shots )
        {
            // Shot n is fired at 600 + n × 2100 ms, so 13 shots end at 27.9 s, just inside the 30
            // s clock, and 10 shots end at 21.6 s.
            string output = game.Wait( 600 );
            for ( int n = 0; n < shots; n++ )
            {
                output += game.Send( "Up" ) + game.Wait( 2100 );
            }
            return output;
        }

        private static IBody NetBody()
        {
            // The string must match the private field's name, or GetField returns null and the
            // GetValue call throws.
            return (IBody)typeof( CBasketMover ).GetField( "mNetBody", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( World.GetEntityAs<CBasketMover>( 204 ) );
        }

        [Fact]
        public void TheClockCountsDownFromTheStartTimeToTimeUpAndTheResultsShowTheTotalTime()
        {
            using ( GameSession game = new GameSession() )
            {
                string output = StartArcade( game );
                Assert.Contains( "PlayerDisplay.TimeDigits = 30\n", output );
                // The display counts whole seconds, so 5 s after Go it reads 25.
                Assert.Contains( "PlayerDisplay.TimeDigits = 25\n", game.Wait( 5000 ) );
                output = game.Wait( 25000 );
                // 30 s after Go the digits reach 0, and TimeUp and its sound follow on the next
                // lines.
                Assert.Contains( "PlayerDisplay.TimeDigits = 0\nshow PlayerDisplay.TimeUp\nsound TimeUp (volume 8)\n", output );
                output += game.Wait( 2100 );
                Assert.Contains( "MatchResultsDialog.Score1 =  Score         0\n", output );
                Assert.Contains( "MatchResultsDialog.Time1 =  Total time   30s\n", output );
                // The pattern allows any lines between closing the mode and reopening the single
                // player menu.
                Assert.Matches( "close ArcadeGameMode\n(.*\n)*open SinglePlayerMenu", game.Send( "Enter" ) );
            }
        }

        [Fact]
        public void TheBasketsSlideFromPlayStopOnTheResultsAndStartOverOnRestart()
        {
            using ( GameSession game = new GameSession() )
            {
                // These are the same keys as StartArcade but without its wait, so the net can be
                // checked while the countdown still runs.
                game.Send( "Enter", "Down", "Down", "Enter", "Enter" );
                IBody net = NetBody();
                game.Wait( 1000 );
                // At 1000 ms the countdown is not over, so the net has not left Z 0.
                Assert.Equal( 0, net.Position.Z );
                game.Wait( 600 );
                // 300 samples 20 ms apart span 6 s, enough to catch the net at both ends of its
                // slide.
                float[] z = Enumerable.Range( 0, 300 ).Select( i => { game.Wait( 20 ); return net.Position.Z; } ).ToArray();
                Assert.InRange( z.Max(), 0.6f, 0.65f );
                Assert.InRange( z.Min(), -0.65f, -0.6f );

                // Escape opens the pause menu with Restart focused and Enter picks it, which puts
                // the net back at Z 0 at once.
                game.Send( "Escape", "Enter" );
                Assert.Equal( 0, net.Position.Z );
                // 34 s covers the new countdown, the 30 s period and the delay before the results.
                game.Wait( 34000 );
                float stopped = net.Position.Z;
                game.Wait( 1000 );
                // Exact equality holds only because the net no longer moves once the results show.
                Assert.Equal( stopped, net.Position.Z );
            }
        }

        [Fact]
        public void EachShotTakesTheSleepingBallClosestToTheCameraSoLandedBallsAreUsedAgain()
        {
            using ( GameSession game = new GameSession() )
            {
                StartArcade( game );
                for ( int n = 0; n < 5; n++ )
                {
                    Assert.Contains( "open PowerMeterWindow", game.Send( "hold Space" ) );
                    game.Send( "release Space" );
                    // 2500 ms lets each of the first four balls land and fall asleep. After the
                    // fifth, 1700 ms is enough to see all five asleep before the next ball is
                    // picked.
                    game.Wait( n < 4 ? 2500 : 1700 );
                }
                CBasketBall[] balls = Enumerable.Range( 101, 5 ).Select( World.GetEntityAs<CBasketBall> ).ToArray();
                TVector3 camera = CameraManager.GetCamera<IFreeCamera>( "Main" ).Position;
                Assert.All( balls, b => Assert.True( b.IsSleeping ) );
                CBasketBall closest = balls.OrderBy( b => ( b.Position - camera ).Length ).First();
                game.Wait( 200 );
                // The sequence match demands that exactly one ball woke in those 200 ms, and that
                // it is the one nearest the camera.
                Assert.Equal( new[] { closest }, balls.Where( b => !b.IsSleeping ) );
                Assert.Contains( "open PowerMeterWindow", game.Send( "hold Space" ) );
            }
        }

        [Fact]
        public void BasketsAgainstTheMovingTargetGiveTwoPointsAndExtraTimeInTheFullVersion()
        {
            using ( GameSession game = new GameSession( fullVersion: true ) )
            {
                StartArcade( game );
                string output = ShootAtTheMovingBasket( game, 10 );
                Assert.Contains( "show PlayerDisplay.2Points\nsound 2Points (volume 8)\nPlayerDisplay.ScoreDigits = 2\n", output );
                Assert.Contains( "show PlayerDisplay.ExtraTime\nsound ExtraTime (volume 8)\n", output );
                int extra = output.IndexOf( "ExtraTime (volume" );
                int before = int.Parse( output.Substring( 0, extra ).Split( "TimeDigits = " ).Last().Split( '\n' )[0] );
                // The clock must rise by 9 or 10 across the bonus. For example, 20 before gives 29
                // or 30 after, depending on whether a second ticks over meanwhile.
                Assert.InRange( int.Parse( output.Substring( extra ).Split( "TimeDigits = " )[1].Split( '\n' )[0] ), before + 9, before + 10 );
            }
        }

        [Fact]
        public void TheTrialNeverGrantsExtraTime()
        {
            using ( GameSession game = new GameSession() )
            {
                StartArcade( game );
                string output = ShootAtTheMovingBasket( game, 13 );
                // Count matches whole lines only, so exactly four baskets are expected from the 13
                // timed shots.
                Assert.Equal( 4, Count( output, "show PlayerDisplay.2Points" ) );
                Assert.DoesNotContain( "ExtraTime", output );
            }
        }

        [Fact]
        public void TheMoverTurnsOnlyOutwardPastItsLimitsAndClampsItsSpeed()
        {
            CBody rim = new CBody( new TVector3(), new TVector3(), new TVector3(), 0 );
            CBody net = new CBody( new TVector3(), new TVector3(), new TVector3(), 0 );
            CBasketMover mover = new CBasketMover( 1, null, null, rim, net, 0.4f, 1.2f, 0.05f, 0.6f );
            mover.Start();
            // Start alone sets the net moving at +0.4.
            Assert.Equal( 0.4f, net.LinearVelocity.Z );

            net.Position = new TVector3( 0, 0, 0.7f );
            rim.Position = new TVector3( 0, 0, 0.5f );
            mover.Update( new TTime( 1000 ) );
            // At Z 0.7 the net is past its limit while moving outward, so it turns. Its speed
            // becomes 0.45 and the rim's velocity takes the opposite sign.
            Assert.Equal( -0.45f, net.LinearVelocity.Z, 4 );
            Assert.Equal( 0.45f, rim.LinearVelocity.Z, 4 );

            net.Position = new TVector3( 0, 0, 0.8f );
            // At Z 0.8 the net is still past the limit but already heading inward, so it keeps its
            // negative sign. After a 100 s update the speed is clamped at 1.2.
            mover.Update( new TTime( 100000 ) );
            Assert.Equal( -1.2f, net.LinearVelocity.Z, 4 );
            Assert.Equal( 1.2f, rim.LinearVelocity.Z, 4 );
        }
    }
}
