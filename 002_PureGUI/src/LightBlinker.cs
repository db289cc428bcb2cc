/*
 * Sweeps a gradient across a renderer's material by moving a UV offset through a
 * MaterialPropertyBlock, alternating a move phase with a wait phase. TryInit runs once from Awake,
 * derives the sweep range and phase speeds in RecalculateParams, and writes the starting offset.
 * Update then advances a 0–1 phase value and writes the offset only while the renderer is visible.
 */
using System.Linq;
using UnityEngine;

public class LightBlinker : MonoBehaviour
{

    public float BlinkInterval = 1.0f;
    public float BlinkTimelenght = 1.0f;
    public float BlinkScale = 1.0f;
    public bool MoveForward = true;

    private Renderer renderer;
    private float from = 1.0f;
    private float to = -1.0f;
    private float waitSpeed = 1.0f;
    private float moveSpeed = 1.0f;
    private float uvScale = 1.0f;

    private MaterialPropertyBlock propBlock;
    private bool isInit;
    private bool contentExist;
    private bool useUnscaledTime;

    private bool isVisible;

    private bool isWaitState;
    private float currentValue;
    
    void Awake()
    {
        TryInit();
    }
    private void Update()
    {
        if (!contentExist || !this.isVisible)
        {
            return;
        }

        float deltaValue = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // The phase value grows at 1/BlinkInterval while waiting and at 1/BlinkTimelenght while
        // moving, so each phase lasts that many seconds.
        currentValue += deltaValue * (isWaitState ? waitSpeed : moveSpeed);

        // On wrap the phase flips and the modulo keeps the overshoot, so 1.05 becomes 0.05. The
        // offset snaps back to from, so the wait phase shows the start position.
        if (currentValue >= 1.0f)
        {
            isWaitState = !isWaitState;
            currentValue %= 1.0f;

            //reset to start point
            propBlock.SetVector(ShaderPropertyIDHolder.GradientTextureUV, new Vector4(uvScale, 1.0f, from, 0.0f));
            renderer.SetPropertyBlock(propBlock);
        }

        if (!isWaitState)
        {
            // Example with MoveForward, BlinkScale 2 and BlinkTimelenght 0.5: from is 1 and to is
            // -2, and after 0.25 s the phase is 0.5, giving an offset of -0.5.
            float lerpValue = Mathf.Lerp(from, to, currentValue);

            propBlock.SetVector(ShaderPropertyIDHolder.GradientTextureUV, new Vector4(uvScale, 1.0f, lerpValue, 0.0f));
            renderer.SetPropertyBlock(propBlock);
        }
    }

    private void OnBecameVisible()
    {
        this.isVisible = true;
    }

    private void OnBecameInvisible()
    {
        this.isVisible = false;
    }

    private void TryInit()
    {
        if (isInit)
        {
            return;
        }

        isInit = true;
        renderer = this.gameObject.GetComponent<Renderer>();

        if (renderer != null && renderer.sharedMaterial != null)
        {
            contentExist = true;

            RecalculateParams();

            propBlock = new MaterialPropertyBlock();
            propBlock.Clear();
            
            propBlock.SetVector(ShaderPropertyIDHolder.GradientTextureUV, new Vector4(BlinkScale, 1.0f, from, 0.0f));
            renderer.SetPropertyBlock(propBlock);
        }
        else
        {
            zalleZo.Error(this, "!!! Render or material is empty on object: " + gameObject.name);
        }
    }

    private void RecalculateParams()
    {
        // The first phase after initialisation is a move, starting from zero.
        isWaitState = false;
        currentValue = 0.0f;

        // Forward sweeps run from 1 down to -BlinkScale, and backward sweeps from BlinkScale + 1
        // down to 0; both cover BlinkScale + 1 units.
        if (MoveForward)
        {
            from = 1.0f;
            to = -BlinkScale;
        }
        else
        {
            from = BlinkScale + 1.0f;
            to = 0.0f;
        }

        // Non-positive durations are replaced by 1 so the speed divisions below stay finite.
        if (BlinkInterval <= float.Epsilon)
        {
            zalleZo.Error(this, "BlinkInterval is 0, set 1.0f on object: " + gameObject.name);
            BlinkInterval = 1.0f;
        }

        if (BlinkTimelenght <= float.Epsilon)
        {
            zalleZo.Error(this, "BlinkTimelenght is 0, set 1.0f on object: " + gameObject.name);
            BlinkTimelenght = 1.0f;
        }

        waitSpeed = 1.0f / BlinkInterval;
        moveSpeed = 1.0f / BlinkTimelenght;
        uvScale = MoveForward ? BlinkScale : -BlinkScale;
    }

    /// <summary>
    /// The multipliers apply to the base durations, not to the current speeds, so repeated calls do
    /// not compound; a multiplier of 2 halves that phase's length. The phase value is not reset.
    /// </summary>
    public void SetSpeedMultiplayer(float in_blinkSpeedMul, float in_waitSpeedMul)
    {
        waitSpeed = in_waitSpeedMul / BlinkInterval;
        moveSpeed = in_blinkSpeedMul / BlinkTimelenght;
    }
}
