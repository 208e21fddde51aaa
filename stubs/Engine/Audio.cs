// Stand-in for the maker's engine (namespaces Engine.Audio and Engine.Common), which isn't available:
// sounds are printed with the volume the options set, and match properties are read from the game's data.
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Engine.Games.Sports;

namespace Engine.Audio
{
    public interface IVoicePlayer
    {
        void Play( string sampleName );
        void Play( string sampleName, float pan );
    }
}

namespace Engine.Audio.API
{
    public static class SoundPlayer
    {
        /// <summary>The samples that are voice lines, played at the voice volume.</summary>
        internal static string[] Voices { get; set; } = new string[0];

        public static void PlaySound( string soundName )
        {
            Print( soundName, "" );
        }

        public static void PlaySound( string soundName, float pan )
        {
            Print( soundName, ", pan " + pan.ToString( CultureInfo.InvariantCulture ) );
        }

        public static void PlaySound3D( string soundName, TVector3 position )
        {
            Print( soundName, "" );
        }

        public static void UpdateListener( int listenerIndex, TVector3 position, TVector3 lookAt ) { }

        private static void Print( string soundName, string pan )
        {
            CCommonProfileData profile = Engine.Input.API.ControllerManager.GetProfileData<CCommonProfileData>( 0 );
            int volume = profile == null ? 0 : Voices.Contains( soundName ) ? profile.VoiceVolume : profile.SoundVolume;
            COutput.Print( "sound " + soundName + " (volume " + volume + pan + ")" );
        }
    }
}

namespace Engine.Common
{
    /// <summary>Reads named properties from the match, then its game mode, then the game's defaults.</summary>
    public class CPropertyParser
    {
        private XElement[] mScopes;

        internal CPropertyParser( params XElement[] scopes )
        {
            mScopes = scopes;
        }

        public string GetStringProperty( string name )
        {
            return mScopes.SelectMany( s => s.Elements( "Property" ) ).Where( p => (string)p.Attribute( "Name" ) == name )
                          .Select( p => (string)p.Attribute( "Value" ) ).FirstOrDefault();
        }

        public string[] GetStringArrayProperty( string name )
        {
            return ( GetStringProperty( name ) ?? "" ).Split( new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries );
        }

        public int GetIntProperty( string name )
        {
            return (int)GetFloatProperty( name );
        }

        public float GetFloatProperty( string name )
        {
            return GetFloatArrayProperty( name ).FirstOrDefault();
        }

        public float[] GetFloatArrayProperty( string name )
        {
            return GetStringArrayProperty( name ).Select( v => float.Parse( v, CultureInfo.InvariantCulture ) ).ToArray();
        }
    }
}
