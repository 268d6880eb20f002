/*
 * Wraps an XNA Model as a drawable image. The constructor stores the model and scale, then reads
 * the first mesh part's vertices into pairs of points that run from each vertex to that vertex
 * plus its normal. Draw renders every mesh with its own bone transform and default lighting. Draw2
 * renders only the first mesh part through the shared effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Ngd4Xna.Graphics
{
	public class NGDModelImage : NGDImageBase
    {
		public NGDModelImage( GraphicsDevice device, Model model, Vector3 scale, BasicEffect effect )
            : base( device, effect )	
		{		
            mModel = model;
			mScale = scale;
			// InitVertices reads the model through the Model property, so mModel must be assigned
			// before this call.
			InitVertices();
		}

		public Model Model 
		{ 
			get { return mModel; } 
		}

		public Vector3 Scale 
		{ 
			get { return mScale; } 
		}

		protected void InitVertices()
		{
			// A model with no meshes, or a first mesh with no parts, makes these indexes throw.
			ModelMesh mesh = this.Model.Meshes[0];
			int stride = mesh.MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride;
			// 32 bytes is the size of VertexPositionNormalTexture: three position floats, three
			// normal floats and two texture floats. Any other layout would be misread by GetData
			// below, so normals is left empty instead.
			if ( stride != 32 )
			{
				normals = new VertexPositionColor[0];
				return;
			}

			VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[mesh.MeshParts[0].NumVertices];
			mesh.MeshParts[0].VertexBuffer.GetData<VertexPositionNormalTexture>(vertices);
			normals = new VertexPositionColor[2 * vertices.Length];
			for ( int i = 0; i < vertices.Length; i ++ )
			{
				normals[2 * i] = new VertexPositionColor( vertices[i].Position, Color.White ) ;
				// Translating the normal by the vertex position gives the far end of a segment.
				// For example, position (1,0,0) with normal (0,1,0) gives (1,1,0).
				normals[2 * i + 1] = new VertexPositionColor(Vector3.Transform(vertices[i].Normal, Matrix.CreateTranslation( vertices[i].Position ) ), Color.White );
			}			
		}

        /// <summary>
        /// Draws only the first mesh part with the shared effect. Scale comes first, so it acts in
        /// model space before the offset and the body matrix are applied.
        /// </summary>
        public void Draw2(Matrix projection, Matrix view)
        {
			ModelMesh mesh = this.Model.Meshes[0];				
			ModelMeshPart part = mesh.MeshParts[0];				

			Device.SetVertexBuffer(part.VertexBuffer);
			Device.Indices = part.IndexBuffer;
			BasicEffect.World = Matrix.CreateScale( Scale ) * OffsetMatrix * Matrix;
			BasicEffect.Projection = projection;
			BasicEffect.View = view;
			BasicEffect.CurrentTechnique.Passes[0].Apply();
            // part.VertexOffset is passed as the base vertex, so part.StartIndex and the indexes
            // it reads count from this part's first vertex.
            Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
	   }

        public override void Draw(Matrix projection, Matrix view)
        {
            Matrix[] transforms = new Matrix[Model.Bones.Count];
            // Absolute transforms fold in every parent bone, so a mesh on a nested bone lands
            // where the model places it.
            Model.CopyAbsoluteBoneTransformsTo(transforms);
            // Scale and offset act after each mesh's bone transform, before the body matrix.
            Matrix world = Matrix.CreateScale( Scale ) * OffsetMatrix * Matrix;
            foreach(ModelMesh mesh in Model.Meshes)
            {
                // Every effect on the model must be a BasicEffect, or this cast throws.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // These settings are written into the model's own effects on each call, so
                    // they override any lighting those effects held before.
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                    effect.View = view;
                    effect.Projection = projection;
                }
                mesh.Draw();
            }
        }
		#region Model
		Model mModel;
		Vector3 mScale;
		VertexPositionColor[] normals;
		#endregion
	}
}
