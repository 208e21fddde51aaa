/*
 * Implements the sports framework's voice playback interface by passing each sample name, and a
 * pan value when given, to the engine's sound player.
 */
using Engine.Audio;
using Engine.Games.Sports;
using API = Engine.Audio.API;

namespace Basket
{
    public class CVoicePlayer : IVoicePlayer
    {
        #region Construction

        public CVoicePlayer()
        {
        }

        #endregion

        #region IVoicePlayer Overrides

        public void Play( string sampleName )
        {
            API.SoundPlayer.PlaySound( sampleName );
        }

        public void Play( string sampleName, float pan )
        {
            API.SoundPlayer.PlaySound( sampleName, pan );
        }
        #endregion
    }
}
