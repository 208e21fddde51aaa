/*
 * Tests for the options screen and the score board screen. Each test drives a GameSession by
 * sending key and pad names and then checks the text log of screen events that comes back. The
 * options test changes settings in one session and reads them back in a second session that uses
 * the same save folder. The score board test writes a tab-separated scoreboards.txt into a save
 * folder before a second session on that folder opens the board.
 */
using System.IO;
using Xunit;
using static Basket.Tests.ClassicTests;

namespace Basket.Tests
{
    public class OptionsAndScoreBoardTests
    {
        [Fact]
        public void OptionsLoadFromTheProfileSaveOnCloseAndSetTheVolumesPlayed()
        {
            string folder;
            using ( GameSession game = new GameSession() )
            {
                folder = game.SaveFolder;
                // With Down, Down, Enter the options screen opens, and all three volumes start at
                // 8 with Zoom On.
                Assert.Contains( "open OptionsScreen: [MusicVolume: 8] [SoundVolume: 8] [VoiceVolume: 8] [Zoom: On]\nfocus MusicVolume\n", game.Send( "Down", "Down", "Enter" ) );
                game.Send( "Escape" );
                // Leaving with Escape after changing nothing must leave the save folder without a
                // Player1.profile.
                Assert.False( File.Exists( Path.Combine( folder, "Player1.profile" ) ) );

                // Traced from the defaults: Left takes Music from 8 to 7, and two Lefts take Sound
                // from 8 to 6. Three Rights stop Voice at 10, not 11. Two Lefts leave Zoom Off.
                string output = game.Send( "Down", "Down", "Enter", "Left", "Down", "Left", "Left", "Down", "Right", "Right", "Right", "Down", "Left", "Left" );
                Assert.Contains( "OptionsScreen.MusicVolume = 7\n", output );
                Assert.Contains( "OptionsScreen.SoundVolume = 6\n", output );
                Assert.Contains( "OptionsScreen.VoiceVolume = 10\n", output );
                Assert.EndsWith( "OptionsScreen.Zoom = Off\n", output );
                // Closing with pad 1 B must persist the values, because the next session reads
                // them back.
                game.Send( "pad 1 B" );
            }
            using ( GameSession again = new GameSession( saveFolder: folder ) )
            {
                Assert.Contains( "open OptionsScreen: [MusicVolume: 7] [SoundVolume: 6] [VoiceVolume: 10] [Zoom: Off]", again.Send( "Down", "Down", "Enter" ) );
                // Escape, Up, Up, Enter, Enter starts a match, and Shoot scores one basket from
                // it. The later asserts tie each volume to its sound.
                string output = again.Send( "Escape", "Up", "Up", "Enter", "Enter" ) + again.Wait( 1600 ) + Shoot( again, 1 );
                // Go plays at the Sound volume of 6.
                Assert.Contains( "sound Go (volume 6)\n", output );
                // 3Points plays at the Voice volume of 10, not at the Sound volume.
                Assert.Contains( "sound 3Points (volume 10)\n", output );
                // With Zoom Off, no field of view change is logged.
                Assert.DoesNotContain( "field of view", output );
            }
        }

        [Fact]
        public void ScoreBoardsShowEachModeAndStageBestFirstAndPageScrollAndToggle()
        {
            using ( GameSession game = new GameSession() )
            {
                // Six local entries and one global entry, all with the same second and third
                // columns, which the board labels Classic.
                File.WriteAllText( Path.Combine( game.SaveFolder, "scoreboards.txt" ),
                    "local\t1\t0\tAnn\t30\nlocal\t1\t0\tBob\t90\nlocal\t1\t0\tCid\t60\nlocal\t1\t0\tDee\t3\nlocal\t1\t0\tEve\t45\nlocal\t1\t0\tFay\t12\nglobal\t1\t0\tGus\t81\n" );
                using ( GameSession again = new GameSession( saveFolder: game.SaveFolder ) )
                {
                    string output = again.Send( "Down", "Down", "Down", "Enter" );
                    // Rows are sorted best first: Bob 90, Cid 60, Eve 45, Ann 30 and Fay 12 fill
                    // the five rows, and Dee 3 is pushed off, so only the down arrow appears.
                    Assert.Contains( "ScoreBoardScreen.Description = Classic\nScoreBoardScreen.Row1 =   1  Bob                      90\nScoreBoardScreen.Row2 =   2  Cid                      60\n", output );
                    Assert.Contains( "ScoreBoardScreen.Row5 =   5  Fay                      12\nshow ScoreBoardScreen.DownArrow\nshow ScoreBoardScreen.LocalTitle\nshow ScoreBoardScreen.ToggleGlobal\n", output );
                    Assert.DoesNotContain( "UpArrow", output );

                    output = again.Send( "Down" );
                    // One Down scrolls by a single row and brings Dee into Row5.
                    Assert.Contains( "ScoreBoardScreen.Row5 =   6  Dee                       3\nshow ScoreBoardScreen.UpArrow\nhide ScoreBoardScreen.DownArrow\n", output );
                    // Scrolling past the last entry logs nothing.
                    Assert.Equal( "", again.Send( "Down" ) );
                    Assert.Contains( "hide ScoreBoardScreen.UpArrow\n", again.Send( "Up" ) );
                    Assert.Equal( "", again.Send( "Up" ) );

                    // Y switches to the global list. Gus is its only entry, so Row2 is blank.
                    output = again.Send( "Y" );
                    Assert.Contains( "ScoreBoardScreen.Row1 =   1  Gus                      81\nScoreBoardScreen.Row2 = \n", output );
                    Assert.Contains( "show ScoreBoardScreen.GlobalTitle\nhide ScoreBoardScreen.LocalTitle\nshow ScoreBoardScreen.ToggleLocal\nhide ScoreBoardScreen.ToggleGlobal\n", output );
                    Assert.Contains( "ScoreBoardScreen.Description = Challenge, stage 1\n", again.Send( "Enter" ) );
                    Assert.Contains( "ScoreBoardScreen.Description = Challenge, stage 2\n", again.Send( "pad 1 A" ) );
                    // X steps back one description.
                    Assert.Contains( "ScoreBoardScreen.Description = Challenge, stage 1\n", again.Send( "X" ) );
                    again.Send( "pad 1 X" );
                    // Two back steps from Challenge stage 1, pad 1 X and then X, land on Split
                    // screen arcade.
                    Assert.Contains( "ScoreBoardScreen.Description = Split screen arcade\n", again.Send( "X" ) );
                    Assert.Contains( "show ScoreBoardScreen.LocalTitle", again.Send( "pad 1 Y" ) );
                }
            }
        }
    }
}
