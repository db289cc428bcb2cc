/*
 * A base progress widget that holds a value and changes it either at once or linearly over
 * TargetValueMoveTime seconds, passing every step to SetValueInstantly, which subclasses override
 * to draw. InitSelf finds or creates the _segmentMesh child with a mesh filter and renderer, looks
 * up an optional _light child, then applies CurrentValue. Update drives the smooth move frame by
 * frame, and SetValue cancels any move in progress. Each step is built from CurrentValue, so a
 * move only advances if SetValueInstantly stores the value there.
 */
using UnityEngine;


namespace PureGUI
{
public class PureProgressWidgetBase : PureWidget
{
    //********************************************************
    ///< PUBLIC MEMBERS
    //********************************************************  
	// in seconds
	public float TargetValueMoveTime = 1.0f;
	
	/// <summary>
	/// Raised by the SegmentCount setter before it reapplies the current value.
	/// </summary>
	public bool m_needUpdateValueVis = false;
	
    //********************************************************
    ///< PRIVAETS MEMBERS
    //********************************************************	
	private const string CHILD_SEGMENT_OBJ_NAME = "_segmentMesh";
	private const string CHILD_LIGHT_OBJ_NAME = "_light";
	
    [SerializeField] public GameObject m_progressObject = null;
    [SerializeField] public GameObject m_lightObject = null;
	
    [SerializeField] protected int m_segmentCount = 0;

    [SerializeField] public float CurrentValue = 0.5f;
	
	private bool m_isSmoothMoveNow = false;
	/// <summary>
	/// Seconds left in the current smooth move; once it reaches zero or below, the value snaps to
	/// the target.
	/// </summary>
	private float m_remainingTime = 0.0f;
	
	private float m_moveDeltaSpeed = 1.0f; // per second
	
	protected float m_targetValue = 0.0f;
    //********************************************************
    ///< CONSTRUCT/DESTRUCT
    //********************************************************    
    public PureProgressWidgetBase() 
	{
    }
	
    //********************************************************
    ///< CONSTANTS
    //********************************************************
    public static string WidgetName				= "PureProgressWidgetBase";
	
	
    //********************************************************
    ///< PROPERTIES
    //********************************************************	
	public int SegmentCount
	{
		get{ return m_segmentCount; }
		set
		{
			if( m_segmentCount != value ) {
				m_segmentCount = value;
				// A change in segment count also cancels any smooth move, because SetValue clears
				// the move flag.
				m_needUpdateValueVis = true;
				SetValue( CurrentValue );
			}
		}
	}
	//*************************************************
	// protect
	//*************************************************
	protected virtual void InitSelf()
	{
		if( m_progressObject == null ) {
			Transform childTransform = this.transform.FindChild( CHILD_SEGMENT_OBJ_NAME );
			if( childTransform != null ) {
				m_progressObject = childTransform.gameObject;
			}
			else {			
				m_progressObject = new GameObject( CHILD_SEGMENT_OBJ_NAME );
				m_progressObject.transform.parent = this.transform;
				m_progressObject.transform.localPosition = Vector3.zero;//set local position to 0;
				
				m_progressObject.AddComponent< MeshFilter >();
				m_progressObject.AddComponent< MeshRenderer >();
				
				// A new mesh object that lands on the default layer is moved to the PureGUI layer.
				if( m_progressObject.gameObject.layer == LayerMask.NameToLayer(DEFAULT_LAYER_NAME) ) {
					m_progressObject.gameObject.layer = LayerMask.NameToLayer(PURE_GUI_LAYER_NAME);
				}
				
			}
		}
	
		if( m_lightObject == null ) {
			Transform childTransform = this.transform.FindChild( CHILD_LIGHT_OBJ_NAME );
			if( childTransform != null ) {
				m_lightObject = childTransform.gameObject;
			}
		}
		
		SetValue( CurrentValue );
	}

    void Update() 
	{
		if( m_isSmoothMoveNow )
		{
			float dt = PureTimer.DeltaTime;
			
			m_remainingTime -= dt;
			
			float curValue = CurrentValue;
			// When time runs out, the value is set to the target exactly, which absorbs any drift
			// left by the per-frame steps.
			if( m_remainingTime > 0.0f ) {
				curValue += m_moveDeltaSpeed * dt;
			}
			else {
				curValue = m_targetValue;
				m_isSmoothMoveNow = false;
			}
			
			// set the current value without any wierd behavior.
			SetValueInstantly( curValue );
		}
    }
	
    //********************************************************
    ///< PUBLIC METHODS
    //********************************************************
	
 	public virtual void SetValueSmooth( float in_newValue )
	{				
		// Asking for the current value starts nothing and leaves any move in progress untouched.
		if( CurrentValue != in_newValue )
		{
			m_isSmoothMoveNow = true;
			m_targetValue = in_newValue;
			// The speed is linear: moving from 0.2 to 0.8 with a move time of 1 second gives 0.6
			// per second, added in steps of speed times frame delta.
			m_moveDeltaSpeed = (m_targetValue - CurrentValue) / TargetValueMoveTime;
			m_remainingTime = TargetValueMoveTime;
		}
	}
	
	public virtual void SetValue( float in_newValue )
	{			
		m_isSmoothMoveNow = false;
		SetValueInstantly( in_newValue );
		
	}
	
	/// <summary>
	/// An empty hook that subclasses override to show the value.
	/// </summary>
	public virtual void SetValueInstantly( float in_newValue )
	{
	}
}
}
