/*
 * Fills the end-of-match results dialog from a CMatchResults passed to OnOpen. It first updates a
 * running tally of challenge wins per player, then shows the stage status, winner markers and up
 * to two player rows, and finally plays a closing sound. The tally lives in the dialog instance
 * and carries over between openings, restarting whenever the results report stage 0.
 */
using Engine;
using Engine.Audio;
using Engine.Games.Sports;
using Engine.Gui;
using System.Text;

namespace Basket
{
    public class CMatchResultsDialog : CDialog
    {
        //---------------------------------------------------------------------
        public CMatchResultsDialog(CLayerParams param)
            : base(param)
        {
            // Holds wins for the two player slots the dialog displays.
            mChallengeWinsCount = new int[2];
        }

        //---------------------------------------------------------------------
        protected override void OnOpen(object param)
        {
            base.OnOpen(null);

            // Any other parameter type leaves the dialog contents untouched.
            CMatchResults matchResults = param as CMatchResults;
            if (matchResults != null)
            {
                // Wins must be tallied before ShowResults, which prints them.
                UpdateChallengeWinsCount(matchResults);
                ShowResults(matchResults);
                PlaySounds(matchResults);
            }
        }

        //---------------------------------------------------------------------
        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        //---------------------------------------------------------------------
        private bool LevelCompleted(CMatchResults results)
        {
            bool challenge = results.GameModeId == CSportsGame.EGameModeId.Challenge1vs1
                          || results.GameModeId == CSportsGame.EGameModeId.Challenge2vs2;

            // A level counts as completed only in challenge modes with the objective met.
            return challenge && results.ObjectiveAchieved;
        }

        //---------------------------------------------------------------------
        private bool IsClassicGameMode(CMatchResults results)
        {
            return results.GameModeId == CSportsGame.EGameModeId.Classic1vs1
                || results.GameModeId == CSportsGame.EGameModeId.Classic2vs2;
        }

        //---------------------------------------------------------------------
        private bool IsChallengeGameMode(CMatchResults results)
        {
            return results.GameModeId == CSportsGame.EGameModeId.Challenge1vs1
                || results.GameModeId == CSportsGame.EGameModeId.Challenge2vs2;
        }

        //---------------------------------------------------------------------
        private bool IsSplitScreen(CMatchResults results)
        {
            return results.GameModeId == CSportsGame.EGameModeId.Classic2vs2
                || results.GameModeId == CSportsGame.EGameModeId.Challenge2vs2
                || results.GameModeId == CSportsGame.EGameModeId.Arcade2vs2;
        }

        //---------------------------------------------------------------------
        private void PlaySounds(CMatchResults results)
        {
            bool challengeGameMode = results.GameModeId == CSportsGame.EGameModeId.Challenge1vs1
                                  || results.GameModeId == CSportsGame.EGameModeId.Challenge2vs2;
            bool missedObjective = challengeGameMode && !results.ObjectiveAchieved;

            // KeepTrying plays only for a missed challenge objective; every other outcome,
            // including all classic and arcade results, plays WellDone.
            Engine.Audio.API.SoundPlayer.PlaySound(missedObjective ? "KeepTrying" : "WellDone");
        }

        //---------------------------------------------------------------------
        private void ShowResults(CMatchResults results)
        {
            // The layout has two fixed slots, one per player, named with suffix 1 and 2.
            int numEntries = 2;

            // Exactly one of three stage banners is shown: LevelCompleted when the objective is
            // met on a non-final stage, AllLevelsCompleted when it is met on the final stage, and
            // GameOver otherwise.
            bool hasNextStage = LevelCompleted(results);
            bool gameOver = hasNextStage && results.IsFinalStage;
            bool showIndividualWinners = !IsSplitScreen(results);
            int winnerIndex = results.GetWinnerIndexByHighestScore();

            ChangeLabelText("Description", new StringBuilder(results.MatchDescription));
            HideWindow("LevelCompleted", !hasNextStage || gameOver);
            HideWindow("AllLevelsCompleted", !gameOver);
            HideWindow("GameOver", hasNextStage);

            // winner indicators
            HideWindow("WinnerLeft",  showIndividualWinners || winnerIndex != 0);
            // Winner markers appear only in split screen, and only on the side matching the
            // highest-score index.
            HideWindow("WinnerRight", showIndividualWinners || winnerIndex != 1);

            // name, score and accuracy
            for (int i = 0; i < numEntries; ++i)
            {
                CLabel p_nameLabel = GetWindow("Name" + (i + 1)) as CLabel;
                CLabel p_scoreLabel = GetWindow("Score" + (i + 1)) as CLabel;
                CLabel p_percentLabel = GetWindow("Percent" + (i + 1)) as CLabel;
                CLabel p_timeLabel = GetWindow("Time" + (i + 1)) as CLabel;
                CLabel p_winsLabel = GetWindow("Wins" + (i + 1)) as CLabel;

                // Slots beyond the reported entry count are hidden entirely.
                if (i < results.NumEntries)
                {
                    CMatchResults.TEntry entry = results.GetEntry(i);

                    if (p_nameLabel != null)
                    {
                        HideWindow(p_nameLabel.Name, false);
                        p_nameLabel.Text = new StringBuilder(entry.mPlayerName);
                    }

                    if (p_scoreLabel != null)
                    {
                        HideWindow(p_scoreLabel.Name, false);
                        // The caption is left-aligned in 9 characters and the value right-aligned
                        // in 5, so the rows line up.
                        p_scoreLabel.Text = new StringBuilder(string.Format("{0,-9}  {1,5}", " Score", entry.mScore));
                    }

                    if (p_percentLabel != null)
                    {
                        HideWindow(p_percentLabel.Name, false);
                        p_percentLabel.Text = new StringBuilder(string.Format("{0,-9}  {1,5}%", " Accuracy", entry.mPercentage));
                    }

                    if (p_timeLabel != null)
                    {
                        // Classic modes show no time. Challenge modes show the remaining clock and
                        // arcade modes the total match duration, both in whole seconds.
                        if (IsClassicGameMode(results))
                        {
                            HideWindow(p_timeLabel.Name, true);
                        }
                        else
                        {
                            HideWindow(p_timeLabel.Name, false);

                            if (IsChallengeGameMode(results))
                            {
                                p_timeLabel.Text = new StringBuilder(string.Format("{0}  {1,4}s", " Time left", entry.mClock.IntSeconds));
                            }
                            else
                            {
                                // arcade
                                p_timeLabel.Text = new StringBuilder(string.Format("{0} {1,4}s", " Total time", entry.mMatchDuration.IntSeconds));
                            }
                        }
                    }

                    if (p_winsLabel != null)
                    {
                        // The wins tally is shown only for challenge split-screen matches.
                        if (IsChallengeGameMode(results) && IsSplitScreen(results))
                        {
                            HideWindow(p_winsLabel.Name, false);
                            p_winsLabel.Text = new StringBuilder(string.Format("{0,-9}  {1,5}", " Wins", mChallengeWinsCount[i]));
                        }
                        else
                        {
                            HideWindow(p_winsLabel.Name, true);
                        }
                    }
                }
                else
                {
                    // this entry doesn't apply - let's hide the corresponding fields
                    if (p_nameLabel != null)
                    {
                        HideWindow(p_nameLabel.Name, true);
                    }

                    if (p_scoreLabel != null)
                    {
                        HideWindow(p_scoreLabel.Name, true);
                    }

                    if (p_percentLabel != null)
                    {
                        HideWindow(p_percentLabel.Name, true);
                    }

                    if (p_timeLabel != null)
                    {
                        HideWindow(p_timeLabel.Name, true);
                    }

                    if (p_winsLabel != null)
                    {
                        HideWindow(p_winsLabel.Name, true);
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private void UpdateChallengeWinsCount(CMatchResults results)
        {
            int winnerIndex = results.GetWinnerIndexByHighestScore();
            // Stops at the two tally slots even if more entries are reported.
            for (int i = 0; i < results.NumEntries && i < mChallengeWinsCount.Length; ++i)
            {
                // Adds one to the winner's slot, but a stage-0 result overwrites instead, so a new
                // run starts from 0 or 1. For example, player 1 winning at stage 0 and again at
                // stage 1 gives [0, 2].
                int challengeWin = (winnerIndex == i) ? 1 : 0;
                if (results.CurrentStage == 0)
                {
                    mChallengeWinsCount[i] = challengeWin;
                }
                else
                {
                    mChallengeWinsCount[i] += challengeWin;
                }
            }
        }

        private int[] mChallengeWinsCount;
    } // class CMatchResultsDialog
} // namespace Basket
