/*
 * Holds four inspector-set groups of renderers, one per material effect state.
 */
using UnityEngine;

public class MaterialEffectObjectSet : MonoBehaviour
{
    public Renderer[] m_boost;
    public Renderer[] m_higlight;
    public Renderer[] m_damaged;
    public Renderer[] m_freeze;
}
