using UnityEngine;

namespace PureGUI
{
/// <summary>
/// Progress drawn as a pie over the widget: a fan mesh from twelve o'clock clockwise through
/// CurrentValue of the full turn, in SegmentCount steps (one per degree when it is 0).
/// </summary>
public class PureProgressWidgetCircle : PureProgressWidgetBase
{
	protected override void Awake()
	{
		base.Awake();
		InitSelf();
	}

	public override void SetValueInstantly( float in_newValue )
	{
		CurrentValue = Mathf.Clamp01( in_newValue );
		if( m_progressObject == null ) {
			return;
		}
		MeshFilter meshFilter = m_progressObject.GetComponent< MeshFilter >();
		if( meshFilter == null ) {
			return;
		}

		int steps = Mathf.Max( 1, Mathf.CeilToInt( ( m_segmentCount > 0 ? m_segmentCount : 360 ) * CurrentValue ) );
		float radius = Mathf.Min( Transform.Width, Transform.Height ) * 0.5f;
		Vector3[] vertices = new Vector3[ steps + 2 ];
		int[] triangles = new int[ steps * 3 ];
		for( int i = 0; i <= steps; i++ ) {
			float angle = 2f * Mathf.PI * CurrentValue * i / steps;
			vertices[ i + 1 ] = new Vector3( Mathf.Sin( angle ) * radius, Mathf.Cos( angle ) * radius, 0f );
			if( i < steps ) {
				triangles[ i * 3 ] = 0;
				triangles[ i * 3 + 1 ] = i + 1;
				triangles[ i * 3 + 2 ] = i + 2;
			}
		}
		Mesh mesh = meshFilter.mesh;
		if( mesh == null ) {
			mesh = new Mesh();
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		meshFilter.mesh = mesh;
	}
}
}
