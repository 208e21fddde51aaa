// Stand-in for the maker's engine (namespace Engine.Graphics), which isn't available: models, meshes and
// cameras are named placeholders from the game's data. Nothing is drawn; cameras switched on or off and
// their field of view are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using Engine.Physics;

namespace Engine.Graphics
{
    public interface IModel
    {
        Matrix Transform { get; set; }
        void ApplyTransforms();
        bool GetBoneTransform( string boneName, ref Matrix transform );
    }

    public interface IEditableMesh
    {
        Matrix Transform { get; set; }
        BoundingSphere BoundingSphere { get; }
        VertexPositionNormalTextureBump[] SourceVertices { get; }
        VertexPositionNormalTextureBump[] DestVertices { get; }
        void CommitVertices();
    }

    public interface IModelInstanceContainer
    {
    }

    /// <summary>A model: its name and its bones' positions, relative to the model.</summary>
    internal class CModel : IModel, IModelInstanceContainer
    {
        private XElement mData;

        public CModel( XElement data )
        {
            mData = data;
            Transform = Matrix.Identity;
        }

        public Matrix Transform { get; set; }

        public void ApplyTransforms() { }

        public bool GetBoneTransform( string boneName, ref Matrix transform )
        {
            XElement bone = mData?.Elements( "Bone" ).FirstOrDefault( e => (string)e.Attribute( "Name" ) == boneName );
            if ( bone == null )
            {
                return false;
            }
            transform = Matrix.CreateTranslation( CBody.ParseVector( (string)bone.Attribute( "Position" ) ).ToXnaVector3() ) * Transform;
            return true;
        }
    }

    /// <summary>A net: rings of vertices in world space around a vertical axis.</summary>
    internal class CEditableMesh : IEditableMesh
    {
        public CEditableMesh( XElement data )
        {
            TVector3 axis = CBody.ParseVector( (string)data.Attribute( "Axis" ) );
            int points = (int)data.Attribute( "Points" );
            List<VertexPositionNormalTextureBump> vertices = new List<VertexPositionNormalTextureBump>();
            foreach ( XElement ring in data.Elements( "Ring" ) )
            {
                float y = (float)ring.Attribute( "Y" ), radius = (float)ring.Attribute( "Radius" );
                for ( int i = 0; i < points; i++ )
                {
                    double angle = 2 * System.Math.PI * i / points;
                    VertexPositionNormalTextureBump vertex = new VertexPositionNormalTextureBump();
                    vertex.Position = new Vector3( axis.X + radius * (float)System.Math.Cos( angle ), y, axis.Z + radius * (float)System.Math.Sin( angle ) );
                    vertices.Add( vertex );
                }
            }
            SourceVertices = vertices.ToArray();
            DestVertices = vertices.ToArray();
            CommittedVertices = vertices.ToArray();
            BoundingSphere = BoundingSphere.CreateFromPoints( vertices.Select( v => v.Position ) );
            Transform = Matrix.Identity;
        }

        public Matrix Transform { get; set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public VertexPositionNormalTextureBump[] SourceVertices { get; private set; }
        public VertexPositionNormalTextureBump[] DestVertices { get; private set; }

        /// <summary>The deformed copy that would be drawn.</summary>
        internal VertexPositionNormalTextureBump[] CommittedVertices { get; private set; }

        public void CommitVertices()
        {
            CommittedVertices = (VertexPositionNormalTextureBump[])DestVertices.Clone();
        }
    }
}

namespace Engine.Graphics.API
{
    public interface ICamera
    {
        TAngle FieldOfView { get; set; }
    }

    public interface IFreeCamera : ICamera
    {
        TVector3 Position { get; set; }
        TAngle3 Rotation { get; set; }
        TVector3 LookAtVector { get; }
        bool Enabled { get; }
    }

    internal class CCamera : IFreeCamera
    {
        private TAngle mFieldOfView;

        public CCamera( string name, TAngle fieldOfView )
        {
            Name = name;
            mFieldOfView = fieldOfView;
        }

        public string Name { get; private set; }

        public TAngle FieldOfView
        {
            get { return mFieldOfView; }
            set
            {
                if ( value.Radians != mFieldOfView.Radians )
                {
                    COutput.Print( string.Format( CultureInfo.InvariantCulture, "camera {0} field of view {1:0.#}", Name, MathHelper.ToDegrees( value.Radians ) ) );
                }
                mFieldOfView = value;
            }
        }

        public TVector3 Position { get; set; }
        public TAngle3 Rotation { get; set; }
        public TVector3 LookAtVector { get { return Rotation.LookAtVector; } }
        public bool Enabled { get; set; }
    }

    /// <summary>The cameras named in data, and each local player's list for single and split screen.</summary>
    public static class CameraManager
    {
        private static Dictionary<string, CCamera> mCameras = new Dictionary<string, CCamera>();
        private static XElement mData;

        public static bool AllowMultipleCameras { get; set; }

        internal static void Load( XElement data )
        {
            mData = data;
            AllowMultipleCameras = false;
            mCameras = data.Elements( "Camera" ).ToDictionary( e => (string)e.Attribute( "Name" ),
                e => new CCamera( (string)e.Attribute( "Name" ), new TAngle( (float)e.Attribute( "FieldOfView" ), TAngle.EUnits.Degrees ) ) );
        }

        public static ICamera GetCamera( string cameraName )
        {
            return GetCamera<ICamera>( cameraName );
        }

        public static T GetCamera<T>( string cameraName ) where T : class, ICamera
        {
            CCamera camera;
            return mCameras.TryGetValue( cameraName ?? "", out camera ) ? camera as T : null;
        }

        public static void EnableCamera( string cameraName, bool enable )
        {
            CCamera camera;
            if ( !mCameras.TryGetValue( cameraName, out camera ) )
            {
                return;
            }
            if ( enable && !AllowMultipleCameras )
            {
                foreach ( CCamera other in mCameras.Values.Where( c => c != camera ) )
                {
                    SetEnabled( other, false );
                }
            }
            SetEnabled( camera, enable );
        }

        public static CArray<string> GetPlayerCameras( int localPlayerIndex, bool splitScreen )
        {
            CArray<string> cameras = new CArray<string>();
            XElement list = mData.Elements( "PlayerCameras" ).FirstOrDefault( e => (int)e.Attribute( "Player" ) == localPlayerIndex && (bool)e.Attribute( "SplitScreen" ) == splitScreen );
            if ( list != null )
            {
                cameras.AddRange( list.Value.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries ) );
            }
            return cameras;
        }

        internal static void DisableAll()
        {
            foreach ( CCamera camera in mCameras.Values )
            {
                SetEnabled( camera, false );
            }
        }

        private static void SetEnabled( CCamera camera, bool enable )
        {
            if ( camera.Enabled != enable )
            {
                camera.Enabled = enable;
                COutput.Print( "camera " + camera.Name + ( enable ? " on" : " off" ) );
            }
        }
    }

    public static class SceneManager
    {
        /// <summary>Models and meshes by name, from the game's data.</summary>
        internal static XElement Data { get; set; }

        public static IModel CreateModel( string modelName )
        {
            return new CModel( Find( "Model", modelName ) );
        }

        public static IEditableMesh CreateEditableMesh( string meshName, string materialName )
        {
            XElement mesh = Find( "Mesh", meshName );
            return mesh != null ? new CEditableMesh( mesh ) : null;
        }

        public static IModelInstanceContainer CreateModelInstanceContainer( string modelName, string textureName, int instanceCount, object unknownOnlyNullPassed, bool flag )
        {
            return new CModel( Find( "Model", modelName ) );
        }

        internal static XElement Find( string kind, string name )
        {
            return Data?.Descendants( kind ).FirstOrDefault( e => (string)e.Attribute( "Name" ) == name );
        }
    }
}

namespace SynapseGaming.LightingSystem.Core
{
    // Stand-in for the lighting library's vertex, which isn't available.
    public struct VertexPositionNormalTextureBump
    {
        /// <summary>
        /// This stub keeps only the position. The lighting library's vertex also carries a normal
        /// and texture coordinates, and none of that reaches a mesh built here.
        /// </summary>
        public Vector3 Position;
    }
}
