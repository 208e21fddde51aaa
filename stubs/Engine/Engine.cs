// Stand-in for the maker's engine (namespace Engine), which isn't available: the core types the game
// uses, written from the game's calls. It draws nothing; what a player would see and hear is printed.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>The console: one line per thing a player would see or hear.</summary>
    internal static class COutput
    {
        public static void Print( string text )
        {
            Console.Out.WriteLine( text );
        }
    }

    public class CArray<T> : List<T>
    {
        public CArray() { }

        public CArray( int capacity ) : base( capacity ) { }

        public int Size { get { return Count; } }

        public T Get( int index ) { return this[index]; }

        public bool ValidIndex( int index ) { return index >= 0 && index < Count; }
    }

    public static class CMath
    {
        public static float LargeFloat { get { return float.MaxValue; } }

        public static float Clamp( float value, float min, float max ) { return System.Math.Min( System.Math.Max( value, min ), max ); }

        public static float Min( float a, float b ) { return System.Math.Min( a, b ); }

        public static float Max( float a, float b ) { return System.Math.Max( a, b ); }

        public static float Lerp( float from, float to, float factor ) { return from + ( to - from ) * factor; }

        public static int Round( float value ) { return (int)System.Math.Round( value ); }

        public static int Sign( int value ) { return System.Math.Sign( value ); }

        public static float Abs( float value ) { return System.Math.Abs( value ); }
    }

    public static class CPlatform
    {
        public static bool IsPC { get { return true; } }

        /// <summary>The store's answer: the trial, until a test's own call says otherwise.</summary>
        public static bool IsDemoVersion { get; internal set; } = true;

        /// <summary>Shows the marketplace; the stand-in completes no purchase.</summary>
        public static void ShowMarketplaceDialog( PlayerIndex playerIndex )
        {
            COutput.Print( "marketplace shown for player " + playerIndex );
        }
    }

    public static class CReflectionHelper
    {
        private static readonly List<Assembly> mAssemblies = new List<Assembly> { typeof( CReflectionHelper ).Assembly };

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void AddCurrentAssembly()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            if ( !mAssemblies.Contains( assembly ) )
            {
                mAssemblies.Add( assembly );
            }
        }

        /// <summary>Creates a registered class named in data, by its full name.</summary>
        internal static T Create<T>( string className, params object[] args ) where T : class
        {
            foreach ( Assembly assembly in mAssemblies )
            {
                Type type = assembly.GetType( className );
                if ( type != null )
                {
                    return (T)Activator.CreateInstance( type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null );
                }
            }
            throw new TypeLoadException( "class not registered: " + className );
        }
    }

    /// <summary>The crash screen: shows the exception in place of the game.</summary>
    public class CExceptionHandler : IDisposable
    {
        private Exception mException;
        private PlayerIndex mPlayerIndex;

        public CExceptionHandler( Exception exception, PlayerIndex playerIndex, string fontName )
        {
            mException = exception;
            mPlayerIndex = playerIndex;
        }

        public void Run()
        {
            COutput.Print( "crash screen for player " + mPlayerIndex + ": " + mException );
        }

        public void Dispose() { }
    }

    /// <summary>Time in whole milliseconds.</summary>
    public struct TTime
    {
        private int mMilliseconds;

        public TTime( int milliseconds ) { mMilliseconds = milliseconds; }

        public int Milliseconds { get { return mMilliseconds; } }

        public float FloatSeconds { get { return mMilliseconds / 1000f; } }

        public int IntSeconds { get { return mMilliseconds / 1000; } }

        public bool IsPositive { get { return mMilliseconds > 0; } }

        public void Clear() { mMilliseconds = 0; }

        public void Clamp( int min, int max ) { mMilliseconds = System.Math.Min( System.Math.Max( mMilliseconds, min ), max ); }

        public static TTime operator +( TTime left, TTime right ) { return new TTime( left.mMilliseconds + right.mMilliseconds ); }

        public static TTime operator -( TTime left, TTime right ) { return new TTime( left.mMilliseconds - right.mMilliseconds ); }
    }

    public struct TVector2
    {
        public float X;
        public float Y;
    }

    public struct TVector3
    {
        public float X;
        public float Y;
        public float Z;

        public TVector3( float x, float y, float z ) { X = x; Y = y; Z = z; }

        public TVector3( Vector3 vector ) : this( vector.X, vector.Y, vector.Z ) { }

        public float Length { get { return ToXnaVector3().Length(); } }

        /// <summary>The yaw whose look-at vector points along this vector.</summary>
        public TAngle AngleXZ { get { return new TAngle( (float)System.Math.Atan2( -X, -Z ) ); } }

        public void Normalize() { this = GetNormalized(); }

        public TVector3 GetNormalized()
        {
            float length = Length;
            return length > 0 ? this * ( 1f / length ) : new TVector3();
        }

        public TVector3 Lerp( TVector3 destination, float factor ) { return new TVector3( Vector3.Lerp( ToXnaVector3(), destination.ToXnaVector3(), factor ) ); }

        public Vector3 ToXnaVector3() { return new Vector3( X, Y, Z ); }

        public static TVector3 operator +( TVector3 left, TVector3 right ) { return new TVector3( left.X + right.X, left.Y + right.Y, left.Z + right.Z ); }

        public static TVector3 operator -( TVector3 left, TVector3 right ) { return new TVector3( left.X - right.X, left.Y - right.Y, left.Z - right.Z ); }

        public static TVector3 operator -( TVector3 value ) { return new TVector3( -value.X, -value.Y, -value.Z ); }

        public static TVector3 operator *( TVector3 vector, float scale ) { return new TVector3( vector.X * scale, vector.Y * scale, vector.Z * scale ); }
    }

    /// <summary>An angle in radians.</summary>
    public struct TAngle
    {
        public enum EUnits
        {
            Radians,
            Degrees,
        }

        internal float Radians;

        public TAngle( float value ) { Radians = value; }

        public TAngle( float value, EUnits units ) { Radians = units == EUnits.Degrees ? MathHelper.ToRadians( value ) : value; }

        public static TAngle Zero { get { return new TAngle(); } }

        public TAngle GetScaled( float factor ) { return new TAngle( Radians * factor ); }

        public static TAngle Lerp( TAngle from, TAngle to, float factor ) { return new TAngle( MathHelper.Lerp( from.Radians, to.Radians, factor ) ); }

        public static TAngle operator +( TAngle left, TAngle right ) { return new TAngle( left.Radians + right.Radians ); }
    }

    /// <summary>Yaw, pitch and roll, turned as XNA's Matrix.CreateFromYawPitchRoll turns them.</summary>
    public struct TAngle3
    {
        public TAngle3( TAngle yaw, TAngle pitch, TAngle roll ) { Yaw = yaw; Pitch = pitch; Roll = roll; }

        public TAngle Yaw { get; set; }

        public TAngle Pitch { get; set; }

        public TAngle Roll { get; set; }

        private Matrix Matrix { get { return Matrix.CreateFromYawPitchRoll( Yaw.Radians, Pitch.Radians, Roll.Radians ); } }

        public TVector3 UpVector { get { return new TVector3( Matrix.Up ); } }

        public TVector3 LookAtVector { get { return new TVector3( Matrix.Forward ); } }

        public static TAngle3 operator +( TAngle3 left, TAngle3 right ) { return new TAngle3( left.Yaw + right.Yaw, left.Pitch + right.Pitch, left.Roll + right.Roll ); }
    }

    /// <summary>A segment from one point to another.</summary>
    public struct TLine
    {
        private Vector3 mStart;
        private Vector3 mEnd;

        public TLine( TVector3 start, TVector3 end ) { mStart = start.ToXnaVector3(); mEnd = end.ToXnaVector3(); }

        public bool Intersects( BoundingSphere sphere )
        {
            Vector3 segment = mEnd - mStart;
            float lengthSquared = segment.LengthSquared();
            float t = lengthSquared > 0 ? MathHelper.Clamp( Vector3.Dot( sphere.Center - mStart, segment ) / lengthSquared, 0, 1 ) : 0;
            return Vector3.Distance( mStart + segment * t, sphere.Center ) <= sphere.Radius;
        }
    }
}

// Namespaces the game imports that supply no type of their own here.
namespace Engine.Math { internal class NamespaceAnchor { } }
namespace Engine.Common.Math { internal class NamespaceAnchor { } }
namespace Engine.Saving { internal class NamespaceAnchor { } }
namespace Engine.UserProfiles.API { internal class NamespaceAnchor { } }
