/*
 * Plays the stimpack perk's timed visual: a screw ring and a circle scale and fade in, the screw's
 * segments disappear one by one over the idle period, and everything fades out by the end of the
 * given duration. StartPerk resets scale, opacity and segments and enters FadeIn. Update then
 * advances FadeIn, Idle, FadeOut and None each frame using a per-state clock and a whole-effect
 * clock. The screw's generated mesh stacks copies of SegmentMesh around the Y axis, and segments
 * are removed by trimming indices from its end.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controlls all stimpack perk visial effect.
/// </summary>
public class PerkStimpackViewController : MonoBehaviour
{
    public GameObject SkrewObj;
    public GameObject BodyObj;
    public GameObject CircleObj;
    public AnimationCurve StartCircleScaleCurve;
    public AnimationCurve StartSkrewScaleCurve;
    public AnimationCurve StartSkrewAndCircleFadeInCurve;
    public AnimationCurve StartBodyFadeInCurve;
    public float FadeInAnimationTimeLenght;
    public float FadeOutAnimationTimeLenght;
    public Mesh SegmentMesh;
    public int SegmentCount;
    public string SegmentCounterSoundName;
    public bool UnscaledDeltaTime = false;

    private enum PerkStimpackState
    {
        FadeIn,
        Idle,
        FadeOut,
        None
    }
    //Private
    private Material m_SkrewMat;
    private Material m_BodyMat;
    private Material m_CircleMat;
    private Transform m_CircleTrans;
    private Transform m_SkrewTrans;
    private Color m_startScrewColor;
    private Color m_startCircleColor;
    private float m_startBodyOpacity;
    /// <summary>
    /// Body curve value at the end of fade-in, used as full body opacity during Idle and FadeOut.
    /// </summary>
    private float m_fadeinBodyOpacity;

    private bool m_isInit = false;

    private PerkStimpackState m_currentState = PerkStimpackState.None;

    private float m_currentStateTime;
    private float m_currentPerkEffectTime;
    private float m_perkEffectTimeLenght;
    private float m_idleStatePerkEffectTimeLenght;
    private float m_startFadeOutAtTime;
    private Mesh m_mergedMesh;
    private int m_currentSegmentCount;
    /// <summary>
    /// Indices trimmed per removed segment; it must match the index count of SegmentMesh's submesh
    /// 0, or trimming cuts the wrong amount.
    /// </summary>
    private const int c_indexCountPerSegment = 6;

    /// <summary>
    /// Plays start perk effect then perk effect will become idle.
    /// </summary>
    /// <param name="in_timeLenght">Perk effect active time(not whole view time) </param>

    public void StartPerk(float in_timeLenght)
    {
        TryInit();
        m_perkEffectTimeLenght = in_timeLenght;
        // For a 10 s effect with 1 s fade-in and 2 s fade-out, fade-out starts at 8 s and Idle
        // lasts 7 s.
        m_startFadeOutAtTime = in_timeLenght - FadeOutAnimationTimeLenght;
        m_idleStatePerkEffectTimeLenght = in_timeLenght - (FadeInAnimationTimeLenght + FadeOutAnimationTimeLenght);
        m_currentState = PerkStimpackState.FadeIn;
        SetScale(1f, 1f); //Выставляем дефолтный масштаб
        SetMaterialParams(0f, 0f); //Фейд параметры, для всех
        m_currentStateTime = 0;
        m_currentPerkEffectTime = 0;
        // Restores the full segment count, rebuilding the mesh if a previous run trimmed it.
        SetSegmentCount(SegmentCount, false);
    }

    void Update()
    {
        float deltaTime;

        if (!UnscaledDeltaTime)
        {
            deltaTime = Time.deltaTime;
        }
        else
        {
             deltaTime = Time.unscaledDeltaTime;
        }
        m_currentStateTime += deltaTime;
        m_currentPerkEffectTime += deltaTime;
        switch (m_currentState)
        {
            case PerkStimpackState.FadeIn:
                SetScale(StartSkrewScaleCurve.Evaluate(m_currentStateTime), StartCircleScaleCurve.Evaluate(m_currentStateTime));
                SetMaterialParams(StartSkrewAndCircleFadeInCurve.Evaluate(m_currentStateTime), StartBodyFadeInCurve.Evaluate(m_currentStateTime));
                // Overshoot is carried into Idle by subtracting rather than zeroing, and scale and
                // materials snap to their end-of-fade-in values.
                if (m_currentStateTime > FadeInAnimationTimeLenght)
                {
                    m_currentStateTime -= FadeInAnimationTimeLenght;
                    m_currentState = PerkStimpackState.Idle;
                    SetScale(1f, 1f);
                    SetMaterialParams(StartSkrewAndCircleFadeInCurve.Evaluate(FadeInAnimationTimeLenght), m_fadeinBodyOpacity);
                }
                break;
            case PerkStimpackState.Idle:
                // The fraction falls from 1 toward 0 across Idle; with SegmentCount 12 and a 7 s
                // idle period, 3.5 s in gives 0.5, which is 6 segments.
                SetSegmentCountByValue(1f - m_currentStateTime / m_idleStatePerkEffectTimeLenght, true);
                // The exit is tested on the whole-effect clock, so the FadeOut start does not
                // depend on the carried overshoot.
                if (m_currentPerkEffectTime >= m_startFadeOutAtTime)
                {
                    m_currentStateTime = 0f;
                    m_currentState = PerkStimpackState.FadeOut;
                }
                break;
            case PerkStimpackState.FadeOut:
                var curveEvalTime = FadeOutAnimationTimeLenght - m_currentStateTime;
                // The fade is linear, and the curves are not used here; with a 2 s fade-out, 0.5 s
                // in gives a scale of 0.75.
                var fadeOutScale = curveEvalTime / FadeOutAnimationTimeLenght;
                SetMaterialParams(fadeOutScale, m_fadeinBodyOpacity * fadeOutScale);
                // The effect ends when total time reaches the requested length, and the opacity is
                // zeroed to hide everything.
                if (m_currentPerkEffectTime >= m_perkEffectTimeLenght)
                {
                    m_currentStateTime = 0;
                    m_currentState = PerkStimpackState.None;
                    SetMaterialParams(0, 0);
                }
                break;
            case PerkStimpackState.None:
                break;
        }
    }

    void Awake()
    {
        TryInit();
    }

    void OnEnable()
    {
        TryInit();
    }

    private void TryInit()
    {
        if (m_isInit)
        {
            return;
        }
        m_isInit = true;
        SetupMaterials();
        m_CircleTrans = CircleObj.transform;
        m_SkrewTrans = SkrewObj.transform;
        m_fadeinBodyOpacity = StartBodyFadeInCurve.Evaluate(FadeInAnimationTimeLenght);
        SetupMesh();
    }

    private void SetupMaterials()
    {
        // The material property returns a per-renderer instance, so fading here does not alter
        // other objects sharing the material.
        m_SkrewMat = SkrewObj.GetComponent<Renderer>().material;
        m_BodyMat = BodyObj.GetComponent<Renderer>().material;
        m_CircleMat = CircleObj.GetComponent<Renderer>().material;
        m_startScrewColor = m_SkrewMat.color;
        m_startCircleColor = m_CircleMat.color;
        m_startBodyOpacity = m_BodyMat.GetFloat(ShaderPropertyIDHolder.Opacity);
    }

    /// <summary>
    /// The screw gets the faded alpha in both its main color and Color2, the circle only in its
    /// main color, and the body through its Opacity float scaled from the captured start value.
    /// </summary>
    private void SetMaterialParams(float in_screwAndCircleOpacity, float m_bodyOpacity)
    {
        var screwColor = m_startScrewColor;
        screwColor.a = m_startScrewColor.a * in_screwAndCircleOpacity;
        m_SkrewMat.color = screwColor;
        m_SkrewMat.SetColor(ShaderPropertyIDHolder.Color2, screwColor);
        var circleColor = m_startCircleColor;
        circleColor.a = m_startCircleColor.a * in_screwAndCircleOpacity;
        m_CircleMat.color = circleColor;
        m_BodyMat.SetFloat(ShaderPropertyIDHolder.Opacity, m_startBodyOpacity * m_bodyOpacity);
    }

    private void SetScale(float in_screwScale, float in_circleScale)
    {
        m_SkrewTrans.localScale = new Vector3(in_screwScale, 1f, in_screwScale);
        m_CircleTrans.localScale = new Vector3(in_circleScale, 1f, in_circleScale);
    }

    private void SetupMesh()
    {
        m_mergedMesh = new Mesh();
        m_mergedMesh.name = "stimpack_skrew_mesh(generated)";
        // Marked dynamic because its indices are rewritten as segments drop.
        m_mergedMesh.MarkDynamic();
        var meshFilter = SkrewObj.GetComponent<MeshFilter>();
        meshFilter.mesh = m_mergedMesh;

    }

    private void ResetMesh(int in_segmentCount)
    {
        var combineList = new List<CombineInstance>(in_segmentCount);
        var combineUnit = new CombineInstance();
        combineUnit.mesh = SegmentMesh;
        combineUnit.subMeshIndex = 0;
        // The step uses SegmentCount, not in_segmentCount, so spacing stays fixed however many are
        // built; 12 segments gives -30° each, starting at 180°.
        var stepAngle = -360f / SegmentCount;
        for (int i = 0; i < in_segmentCount; i++)
        {
            var quatRotation = Quaternion.AngleAxis(stepAngle * i + 180, Vector3.up);
            combineUnit.transform = Matrix4x4.TRS(Vector3.zero, quatRotation, Vector3.one);
            combineList.Add(combineUnit);
        }
        // Merging into one submesh is required because SetSegmentCount trims submesh 0 only.
        m_mergedMesh.CombineMeshes(combineList.ToArray(), true, true);
        m_currentSegmentCount = in_segmentCount;
    }

    private void SetSegmentCount(int in_count, bool in_withSound)
    {
        if (m_currentSegmentCount == in_count)
        {
            return;
        }
        // Growing rebuilds the mesh at the new count, which makes the tail count below zero.
        if (m_currentSegmentCount < in_count)
        {
            ResetMesh(in_count);
        }
        // Sound plays only in scaled-time mode, only when requested, and on any change in count,
        // including growth.
        if (!UnscaledDeltaTime)
        {
             if (in_withSound)
            {
                MasterAudioHelper.Play3DSound(SegmentCounterSoundName, this.transform);
            }
        }

        // Shrinking from 12 to 9 removes 18 indices, the last three segments built.
        var tail_vertexCount = c_indexCountPerSegment * (m_currentSegmentCount - in_count);
        var indexes = new List<int>(m_mergedMesh.GetIndices(0));
        // If there are too few indices, the mesh and the stored count are left unchanged.
        if (indexes.Count >= tail_vertexCount)
        {
            indexes.RemoveRange(indexes.Count - tail_vertexCount, tail_vertexCount);
            m_mergedMesh.SetIndices(indexes.ToArray(), MeshTopology.Triangles, 0);
            m_currentSegmentCount = in_count;
        }
    }

    public void SetSegmentCountByValue(float in_value, bool in_withSound)
    {
        // The cast truncates: 12 × 0.49 gives 5 segments.
        var newSegmentCount = (int)(SegmentCount * in_value);
        SetSegmentCount(newSegmentCount, in_withSound);
    }
}
