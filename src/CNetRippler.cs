/*
 * Deforms the lower part of a net mesh around the nearest ball each frame and eases it back
 * afterwards. The constructor chooses the movable vertices once, namely those below three quarters
 * of the mesh's height. Between updates, balls call CheckBall, which keeps only the ball closest
 * to the mesh centre. Update then pushes nearby movable vertices outward or blends them towards
 * their rest positions, commits the mesh, and clears the nearest-ball record for the next frame.
 */
using Engine;
using Engine.Logic;
using Engine.Graphics;
using SynapseGaming.LightingSystem.Core;
using Microsoft.Xna.Framework;


namespace Basket
{
    public class CNetRippler : CEntity
    {
        private IEditableMesh mMesh;
        private int[] mMovableVertices;
        private Vector3 mNearestBallPosition;
        private float mNearestBallRadius;
        /// <summary>
        /// Starts at 1000, so a ball 1000 or more units from the net centre is never recorded.
        /// </summary>
        private float mNearestBallDistance;
        private bool mNearestBallValid;

        public CNetRippler( int entityId, IEditableMesh mesh )
            : base( entityId )
        {
            UpdateOrder = 100;
            mMesh = mesh;
            mMovableVertices = FindMovableVertices();
            mNearestBallDistance = 1000.0f;
            mNearestBallValid = false;
        }

        #region Private Methods

        /// <summary>
        /// Height that divides movable vertices from fixed ones. With Y running from -1 to 1 it is
        /// -1 + 0.75 × 2 = 0.5.
        /// </summary>
        private float FindThresholdY()
        {
            float y = 0.0f;
            if( mMesh != null ){
                VertexPositionNormalTextureBump[] vertices = mMesh.SourceVertices;
                int count = vertices.Length;

                float maxY = -1000.0f;
                float minY = 1000.0f;

                for( int i = 0; i < count; ++i){
                    maxY = CMath.Max( vertices[i].Position.Y, maxY );
                    minY = CMath.Min( vertices[i].Position.Y, minY );
                }

                // Threshold Y position is between min and max position
                y = CMath.Lerp( minY, maxY, 0.75f );
            }
            return y;
        }

        private int[] FindMovableVertices()
        {
            if( mMesh != null ){
                CArray<int> indices = new CArray<int>( 100 );
                VertexPositionNormalTextureBump[] vertices = mMesh.SourceVertices;
                int count = vertices.Length;
                float threshold = FindThresholdY();

                for( int i = 0; i < count; ++i ){
                    // Vertices above the threshold, the top quarter near the rim, stay fixed in
                    // place.
                    if( vertices[i].Position.Y < threshold ){
                        // Low points are movable
                        indices.Add( i );
                    }
                }

                return indices.ToArray();
            }
            return null;
        }

        #endregion

        #region Public Methods

        public void CheckBall( Vector3 position, float radius )
        {
            // Check nearest ball position
            Vector3 center = mMesh.BoundingSphere.Center + mMesh.Transform.Translation;
            float distance = (position - center).Length();
            // Keeps only the closest ball reported since the last Update.
            if( distance < mNearestBallDistance ){
                mNearestBallDistance = distance;
                mNearestBallPosition = position;
                mNearestBallRadius = radius;
                mNearestBallValid = true;
            }
        }

        #endregion

        #region CEntity Overrides

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            if( mMesh != null && mMovableVertices != null ){
                VertexPositionNormalTextureBump[] srcVertices = mMesh.SourceVertices;
                VertexPositionNormalTextureBump[] destVertices = mMesh.DestVertices;
                int count = mMovableVertices.Length;
                Vector3 center = mMesh.BoundingSphere.Center;

                // Moves the ball into mesh space by removing the translation alone, matching how
                // CheckBall builds the world centre.
                Vector3 localBallPosition = mNearestBallPosition - mMesh.Transform.Translation;
                // Vertices within 1.5 ball radii are affected; a radius of 0.12 gives 0.18.
                float nearestRadius = mNearestBallRadius * 1.5f;
                float nearestRadiusSquared = nearestRadius * nearestRadius;

                for( int i = 0; i < count; ++i ){
                    int index = mMovableVertices[i];
                    // Each frame starts from the untouched source vertex, so displacements do not
                    // pile up across frames.
                    VertexPositionNormalTextureBump vertex = srcVertices[index];

                    // Compare distance between ball and vertex
                    Vector3 direction = vertex.Position - localBallPosition;
                    float dSquared = direction.LengthSquared();

                    if( mNearestBallValid && dSquared < nearestRadiusSquared ){
                        // Displace vertex for the ball
                        Vector3 displacement = vertex.Position - center;
                        // Flattened to the horizontal, so the vertex moves away from the net's
                        // vertical axis without changing height.
                        displacement.Y = 0.0f;
                        displacement.Normalize();
                        // The vertex moves outward by however far it sits inside the reach. With a
                        // reach of 0.18 and a vertex 0.1 from the ball, it moves 0.08.
                        vertex.Position = vertex.Position + displacement * (nearestRadius - direction.Length());
                        destVertices[index] = vertex;
                    }else{
                        // Tween vertex back to initial position
                        vertex.Position = Vector3.Lerp( destVertices[index].Position, vertex.Position, 0.25f );
                        destVertices[index] = vertex;
                    }
                }

                mMesh.CommitVertices();
            }

            // The record is cleared after each update, so a ball must report again on every frame
            // to keep the net deformed.
            mNearestBallDistance = 1000.0f;
            mNearestBallValid = false;
        }

        public void Restart()
        {
        }

        #endregion
    }
}
