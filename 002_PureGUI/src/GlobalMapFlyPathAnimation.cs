/*
 * Animates one path instance each frame: a dot texture scrolls continuously along the shared
 * ribbon mesh, while a blink sweeps from start to end, hides for a set time, then repeats.
 * GlobalMapFlyPath configures it in a fixed order: first start, end and direction, then
 * SwitchPathDirection to place the end markers, then SetType for the color, then SetMesh for the
 * mesh and its UV length. Color and UV values reach the renderers through material property
 * blocks, which are created on demand.
 */
using UnityEngine;

public class GlobalMapFlyPathAnimation : MonoBehaviour 
{
    public Renderer DotRenderer;
    public Renderer BlinkRenderer;

    public MeshFilter DotMeshFilter;
    public MeshFilter BlinkMeshFilter;

    public float DotMoveSpeed = 1.0f;
    public float BlinkMoveSpeed = 1.0f;

    /// <summary>
    /// Seconds the blink stays hidden between two sweeps.
    /// </summary>
    public float BlinkHidenPeriodTimelenght = 1.0f;

    public Transform StartPoint;
    public Transform EndPoint;

    /// <summary>
    /// Update divides by this value and adds its inverse to the blink's offset range, so it must be
    /// non-zero.
    /// </summary>
    public float BlinkUVRealativeScale = 1.0f;

    // privates. 
    private float m_currentDotMoveValue;
    private float m_currentBlinkMoveValue;
    /// <summary>
    /// True while the blink sweeps and false during the hidden pause.
    /// </summary>
    private bool m_isBlinkMoveState = true;
    /// <summary>
    /// Total U of the mesh, set by SetMesh; the blink step divides by it, so it must be positive.
    /// </summary>
    private float m_pathUVLenght = 1.0f;
    private float m_currentBlinkHidenTime;
    private bool m_isForwardDirection = true;

    private Vector3 m_startPos;
    private Vector3 m_endPos;
    private Vector3 m_direction;

    private bool m_MpbIsInit = false;

    private MaterialPropertyBlock m_segmentPropBlock;
    private MaterialPropertyBlock m_blinkPropBlock;

    private Color m_color = Color.gray;

    /// <summary>
    /// The blocks are created lazily because ApplyColor can run through SetType right after the
    /// path object is instantiated, before any Update.
    /// </summary>
    private void TryInitMPB()
    {
        if (m_MpbIsInit)
        {
            return;
        }

        m_MpbIsInit = true;

        m_segmentPropBlock = new MaterialPropertyBlock();
        m_blinkPropBlock = new MaterialPropertyBlock();
    }

	// Update is called once per frame
	void Update () 
    {
        float deltaTime = Time.deltaTime;

        TryInitMPB();

        // moving segment.
        m_currentDotMoveValue += deltaTime * DotMoveSpeed;
        if (m_currentDotMoveValue > 1.0f)
        {
            m_currentDotMoveValue %= 1.0f;
        }

        m_segmentPropBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, (new Vector4(m_isForwardDirection ? 1 : -1, 1.0f, -m_currentDotMoveValue, 0.0f)));
        DotRenderer.SetPropertyBlock(m_segmentPropBlock);

        // moving blink.
        if (m_isBlinkMoveState)
        {
            // Dividing by the UV length keeps the blink's speed in UV units constant, so a sweep
            // takes m_pathUVLenght / BlinkMoveSpeed seconds, e.g. 20 / 5 = 4 s.
            m_currentBlinkMoveValue += deltaTime * (BlinkMoveSpeed / m_pathUVLenght);
            if (m_currentBlinkMoveValue >= 1.0f)
            {
                m_currentBlinkMoveValue = 0.0f;
                m_isBlinkMoveState = false;
                BlinkRenderer.enabled = false;
            }
            else
            {
                float blinkRelScale = 1.0f / BlinkUVRealativeScale;
                // The offset falls from 1/scale at progress 0 to -m_pathUVLenght at progress 1;
                // with scale 0.5 and length 20, that is 2 down to -20, which spans the path plus
                // one blink length.
                float uvOffset = blinkRelScale - (m_pathUVLenght + blinkRelScale) * m_currentBlinkMoveValue;
                m_blinkPropBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, (new Vector4(m_isForwardDirection ? -BlinkUVRealativeScale : BlinkUVRealativeScale, 1.0f, uvOffset, 0.0f)));
                BlinkRenderer.SetPropertyBlock(m_blinkPropBlock);
            }
        }
        else
        {
            // Progress was reset to 0 when the sweep ended, so after the pause the blink restarts
            // from the start.
            m_currentBlinkHidenTime += deltaTime;
            if (m_currentBlinkHidenTime >= BlinkHidenPeriodTimelenght)
            {
                m_currentBlinkHidenTime = 0.0f;
                m_isBlinkMoveState = true;
                BlinkRenderer.enabled = true;
            }
        }
	}

    /// <summary>
    /// Both filters receive the same mesh. The UV length is stored even when a filter is missing.
    /// </summary>
    public void SetMesh(Mesh in_pathMesh, float in_uvMeshLenght)
    {
        if (DotMeshFilter)
        {
            DotMeshFilter.mesh = in_pathMesh;
        }

        if (BlinkMeshFilter)
        {
            BlinkMeshFilter.mesh = in_pathMesh;
        }

        m_pathUVLenght = in_uvMeshLenght;
    }

    public void SetType(GlobalMapFlyPath.FLY_PATH_TYPE in_type)
    {
        SetTypeImpl(in_type);
    }

    public void SetPathStartEndDirectionVec(Vector3 in_startPos, Vector3 in_endPos, Vector3 in_direction)
    {
        m_startPos = in_startPos;
        m_endPos = in_endPos;
        m_direction = in_direction;
    }

    /// <summary>
    /// SetPathStartEndDirectionVec must run first. Going backward swaps the marker positions and
    /// negates the direction, and both markers get the rotation that turns their local left axis
    /// onto that direction.
    /// </summary>
    public void SwitchPathDirection(bool in_forward)
    {
        m_isForwardDirection = in_forward;
        StartPoint.position = in_forward ? m_startPos : m_endPos;
        EndPoint.position = in_forward ? m_endPos : m_startPos;
        Quaternion rot = Quaternion.FromToRotation(Vector3.left, in_forward ? m_direction : -m_direction);
        StartPoint.rotation = rot;
        EndPoint.rotation = rot;
    }

    /// <summary>
    /// Every distinct enum value has a case; the SQUAD_WAR names share values with the attack
    /// members and so get those colors.
    /// </summary>
    private void SetTypeImpl(GlobalMapFlyPath.FLY_PATH_TYPE in_type)
    {
        switch (in_type)
        {
            case GlobalMapFlyPath.FLY_PATH_TYPE.MINERAL:
                m_color = new Color32(180, 200, 200, 255);
                break;
            case GlobalMapFlyPath.FLY_PATH_TYPE.URAN:
                m_color = new Color32(57, 137, 57, 255);
                break;
            case GlobalMapFlyPath.FLY_PATH_TYPE.ORE:
                m_color = new Color32(230, 210, 0, 255);
                break;

            case GlobalMapFlyPath.FLY_PATH_TYPE.ALLY_SUCCESS_ATTACK:
                m_color = new Color(0.0f, 0.7f, 0.0f, 1.0f);
                break;
            case GlobalMapFlyPath.FLY_PATH_TYPE.ENEMY_SUCCESS_ATTACK:
                m_color = new Color(0.8f, 0.0f, 0.0f, 1.0f);
                break;
            case GlobalMapFlyPath.FLY_PATH_TYPE.FAILED_ATTACK:
                m_color = Color.gray;
                break;

            case GlobalMapFlyPath.FLY_PATH_TYPE.ALLY_LIVE_ATTACK:
                m_color = new Color(0.0f, 0.0f, 0.8f, 1.0f);
                break;

            case GlobalMapFlyPath.FLY_PATH_TYPE.ENEMY_LIVE_ATTACK:
                m_color = new Color(1.0f, 0.5f, 0.0f, 1.0f);
                break;
        }

        ApplyColor(m_color);
    }

    /// <summary>
    /// The color stays in m_segmentPropBlock, which Update also applies to DotRenderer each frame,
    /// so the dot gets the color too. The markers and this object's renderer receive the block only
    /// here, with whatever UV it holds at that moment; each of them must have a Renderer.
    /// </summary>
    private void ApplyColor(Color in_color)
    {
        TryInitMPB();

        if (m_MpbIsInit)
        {
            m_segmentPropBlock.SetColor(ShaderPropertyIDHolder.Color, m_color);

            StartPoint.GetComponent<Renderer>().SetPropertyBlock(m_segmentPropBlock);
            EndPoint.GetComponent<Renderer>().SetPropertyBlock(m_segmentPropBlock);
            this.gameObject.GetComponent<Renderer>().SetPropertyBlock(m_segmentPropBlock);
        }
    }
}
