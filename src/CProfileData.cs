/*
 * Extends the common profile with challenge-mode progress: the current stage and a fixed-size
 * array holding each match's score and time left. MatchCount allocates the array and
 * StoreMatchResult fills one slot. SaveData and LoadData write and read the stage, then a count,
 * then one score and millisecond pair per slot, in that order. ComputeChallengeScore and
 * ChallengeProgressSaved read only the slots up to and including the current stage.
 */
using System.IO;
using Engine;
using Engine.Saving;
using Engine.Games.Sports;

namespace Basket
{
    public class CProfileData : CCommonProfileData
    {
        private struct TChallengeMatchResult
        {
            public int mScore;
            public TTime mTimeLeft;
        }

        private TChallengeMatchResult[] mChallengeResults;

        /// <summary>
        /// Zero-based. Results at indices up to and including this stage count towards the total.
        /// </summary>
        public int ChallengeModeStage { get; set; }

        public CProfileData( string userName )
            : base( userName )
        {
            ChallengeModeStage = 0;
        }

        public int MatchCount 
        {
            get
            {
                if ( mChallengeResults == null )
                {
                    return 0;
                }
                return mChallengeResults.Length;
            }
            set
            {
                // Zero or negative values are ignored and keep the old array. Any positive value
                // replaces it with a fresh array, dropping all stored results.
                if ( value > 0 )
                {
                    mChallengeResults = new TChallengeMatchResult[value];
                }
            }
        }

        public void StoreMatchResult( int matchIndex, int score, TTime timeLeft )
        {
            if ( mChallengeResults != null )
            {
                // Out-of-range indices, and calls made before MatchCount has allocated the array,
                // are ignored without error.
                if ( matchIndex >= 0 && matchIndex < mChallengeResults.Length )
                {
                    mChallengeResults[matchIndex].mScore    = score;
                    mChallengeResults[matchIndex].mTimeLeft = timeLeft;
                }
            }
        }

        protected override void SaveData( BinaryWriter writer )
        {
            if ( writer != null )
            {
                writer.Write( ChallengeModeStage );
                // LoadData always reads a count, so a count of zero is written when no results
                // exist.
                if ( mChallengeResults != null )
                {
                    int count = mChallengeResults.Length;
                    writer.Write( count );
                    for ( int i = 0; i < count; ++i )
                    {
                        writer.Write( mChallengeResults[i].mScore );
                        // Time left is written as its Milliseconds value, which LoadData reads
                        // back as an Int32 and wraps in a new TTime.
                        writer.Write( mChallengeResults[i].mTimeLeft.Milliseconds );
                    }
                }
                else
                {
                    writer.Write( 0 );
                }
            }
        }

        protected override void LoadData( BinaryReader reader )
        {
            if ( reader != null )
            {
                ChallengeModeStage = reader.ReadInt32();
                int count = reader.ReadInt32();
                // A count of zero leaves the array as it was, including any results held before
                // loading, and the loop then does nothing.
                MatchCount = count;
                for ( int i = 0; i < count; ++i )
                {
                    mChallengeResults[i].mScore    = reader.ReadInt32();
                    mChallengeResults[i].mTimeLeft = new TTime( reader.ReadInt32() );
                }
            }
        }

        public int ComputeChallengeScore()
        {
            int score = 0;
            if ( mChallengeResults != null )
            {
                // Stops at the end of the array or after the current stage, whichever comes first.
                for ( int i = 0; i < mChallengeResults.Length && i <= ChallengeModeStage; ++i )
                {
                    TChallengeMatchResult result = mChallengeResults[i];
                    // Each slot adds its score, a bonus of 1000 times its index, and one point per
                    // whole 100 ms left. For example, index 2 with score 30 and 4550 ms left adds
                    // 30 + 2000 + 45 = 2075.
                    score += result.mScore + i * 1000 + result.mTimeLeft.Milliseconds / 100;
                }
            }
            return score;
        }

        public bool ChallengeProgressSaved()
        {
            int score = 0;
            if ( mChallengeResults != null )
            {
                // The loop stops at the first slot that makes the running sum non-zero, so one
                // scored match within the reached stages is enough.
                for ( int i = 0; score == 0 && i < mChallengeResults.Length && i <= ChallengeModeStage; ++i )
                {
                    TChallengeMatchResult result = mChallengeResults[i];
                    score += result.mScore;
                }
            }
            // All-zero scores, or no array at all, count as no saved progress.
            return ( score > 0 );
        }
    }
}
