// Stand-in for the maker's engine (namespace Engine.Physics), which isn't available: bodies that move by
// their velocity, balls that fall and come to rest on the floor. Nothing collides.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Engine.Physics
{
    public interface IBody
    {
        TVector3 Position { get; set; }
        TVector3 LinearVelocity { get; set; }
        TVector3 ShapeCenter { get; }
        TVector3 BBoxDimensions { get; }
        Matrix WorldMatrix { get; }
        void Reset();
    }

    /// <summary>
    /// A body; a ball (Radius above 0) falls under gravity and sleeps on the floor. A body given a
    /// velocity wakes.
    /// </summary>
    internal class CBody : IBody
    {
        private TVector3 mVelocity;
        private TVector3 mRestPosition;
        private TVector3 mCenter;

        public CBody( TVector3 position, TVector3 center, TVector3 size, float radius )
        {
            Position = mRestPosition = position;
            mCenter = center;
            BBoxDimensions = size;
            Radius = radius;
        }

        public float Radius { get; private set; }

        public bool Awake { get; private set; }

        public TVector3 Position { get; set; }

        public TVector3 LinearVelocity
        {
            get { return mVelocity; }
            set { mVelocity = value; Awake = value.Length > 0; }
        }

        public TVector3 ShapeCenter { get { return mCenter + Position; } }

        public TVector3 BBoxDimensions { get; private set; }

        public Matrix WorldMatrix { get { return Matrix.CreateTranslation( Position.ToXnaVector3() ); } }

        public void Reset()
        {
            Position = mRestPosition;
            LinearVelocity = new TVector3();
        }

        /// <summary>Moves the body exactly along its parabola, so each frame lands on the curve.</summary>
        public void Step( float seconds )
        {
            if ( !Awake )
            {
                return;
            }
            float gravity = Radius > 0 ? -9.81f : 0;
            Position += mVelocity * seconds + new TVector3( 0, 0.5f * gravity * seconds * seconds, 0 );
            mVelocity.Y += gravity * seconds;
            if ( Radius > 0 && Position.Y <= Radius )
            {
                Position = new TVector3( Position.X, Radius, Position.Z );
                LinearVelocity = new TVector3();
            }
        }

        internal static TVector3 ParseVector( string text )
        {
            float[] values = ( text ?? "0 0 0" ).Split( ' ' ).Select( v => float.Parse( v, CultureInfo.InvariantCulture ) ).ToArray();
            return new TVector3( values[0], values[1], values[2] );
        }
    }
}

namespace Engine.Physics.API
{
    public static class Simulator
    {
        private static List<CBody> mBodies = new List<CBody>();

        /// <summary>Collision models by name: their box, from the game's data.</summary>
        internal static XElement Data { get; set; }

        public static void Reset()
        {
            mBodies.Clear();
        }

        public static IBody CreateCollisionModel( string collisionModelName, Matrix transform )
        {
            XElement model = Data?.Elements( "CollisionModel" ).FirstOrDefault( e => (string)e.Attribute( "Name" ) == collisionModelName );
            if ( model == null )
            {
                return null;
            }
            TVector3 size = CBody.ParseVector( (string)model.Attribute( "Size" ) );
            return new CBody( new TVector3( transform.Translation ), new TVector3(), size, 0 );
        }

        public static void AddBody( IBody body )
        {
            if ( !mBodies.Contains( (CBody)body ) )
            {
                mBodies.Add( (CBody)body );
            }
        }

        internal static void RemoveBody( IBody body )
        {
            mBodies.Remove( (CBody)body );
        }

        internal static void Step( TTime elapsed )
        {
            foreach ( CBody body in mBodies )
            {
                body.Step( elapsed.FloatSeconds );
            }
        }
    }
}
