/*
 * A widget that draws a 3x3 vertex grid spanning its dimension as a generated mesh. The first
 * content init adds a MeshRenderer and MeshFilter if they are absent and attaches one mesh; every
 * later init, dimension change or UV multiplier change refills that same mesh.
 */
using UnityEngine;

namespace PureGUI
{
	[AddComponentMenu("PureGUI/Widgets/PureVignetteWidget")]
	public class PureVignetteWidget : PureWidget
	{
		public static string WidgetName = "PureVignetteWidget";

		private bool m_isInit = false;
		private Mesh m_mesh	  = null;

		[SerializeField]
		private float UV_multiplier = 1.0f;

		public float UV_multiplierProp
		{
			get { return this.UV_multiplier; }
			set 
			{ 
				this.UV_multiplier = value;
				this.OnSelfDimensionChange();
			}
		}

		protected override void InitContentImpl () 
		{
			if( !m_isInit )
			{
				m_isInit = true;

				MeshRenderer renderer = this.GetComponent<MeshRenderer>();
				if( renderer == null)
				{
					renderer = this.gameObject.AddComponent<MeshRenderer>();
				}

				MeshFilter filter = this.GetComponent<MeshFilter>();
				if( filter == null)
				{
					filter = this.gameObject.AddComponent<MeshFilter>();
				}

				if( m_mesh == null )
				{
					m_mesh = new Mesh();
				}
				m_mesh.name = "vignetteMesh";
				filter.mesh = m_mesh;
			}

			this.FillMesh(m_mesh, this.Transform.Dimension);
		}

		public override void OnSelfDimensionChange ()
		{
			// Skipped before the first InitContentImpl, because the mesh and its components do not
			// exist yet.
			if( m_isInit && m_mesh != null)
			{
				this.FillMesh( m_mesh, this.Transform.Dimension );
			}
		}

		private void FillMesh( Mesh in_mesh, Vector2 in_dimension )
		{
			Vector2 dim = in_dimension * 0.5f;
			
			// Grid coordinates in -1..1 serve both as UVs and, scaled by half the dimension, as
			// positions; a dimension of (200,100) turns (1,1) into vertex (100,50).
			Vector2[] uvs = new Vector2[9]
		    { 
				new Vector2( -1, 0 ),
				new Vector2( -1, 1 ),
				new Vector2( 0, 1),
				new Vector2( 0, 0),
				new Vector2( 1, 1),
				new Vector2( 1, 0),
				new Vector2( -1, -1 ),
				new Vector2( 0, -1 ),
				new Vector2( 1, -1 )
			};
			
			Vector3[] verticles = new Vector3[9];
			Vector3 tempVertex	= Vector3.zero;
			
			Color[] colors = new Color[9];
			for(int i = 0; i<uvs.Length; i++)
			{
				tempVertex = (Vector3)uvs[i];
				tempVertex.x *= dim.x;
				tempVertex.y *= dim.y;
				verticles[i] = tempVertex;
				colors[i] = Color.white;
			}
			
			// UVs are scaled after the positions are built, so the multiplier changes texture
			// mapping but not mesh size.
			if(UV_multiplier != 1.0f)
			{
				for(int i = 0; i<uvs.Length; i++)
				{
					uvs[i] *= UV_multiplier;
				}
			}
			
			// Four quads around center vertex 3, in order top-left, top-right, bottom-left and
			// bottom-right, two triangles each.
			int[] triangles = new int[] 
			{ 
				0, 1, 2, 
				0, 2, 3, 
				
				3, 2, 4, 
				3, 4, 5, 
				
				6, 0, 3, 
				6, 3, 7, 
				
				7, 3, 5, 
				7, 5, 8 
			};
			
			//--construct mesh--
			in_mesh.Clear(true);
			in_mesh.vertices = verticles;
			in_mesh.uv = uvs;
			in_mesh.colors = colors;
			
			in_mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
			in_mesh.Optimize();
			in_mesh.RecalculateBounds();
		}

	}
}
