/*
 * Lifts a linked object along LiftTransform. Link parents the object under LinkTransform and
 * measures its height above its pivot. Update moves LiftTransform to that height times LiftValue
 * whenever LiftValue changes. Unlinking, which also runs on disable, detaches the object and moves
 * it to the world origin.
 */
using UnityEngine;

public class UniversalDestroyController : MonoBehaviour
{
    public int      DestroyTimeInMS = 1000;

    public Transform    LinkTransform;
    public Transform    LiftTransform;

    private GameObject  m_linkedObj;
    private float       m_linkedObjHeight = 4f;
    private float       m_lastUpdatedLiftValue = -1f;

    public float LiftValue = -1f;

    public void Update()
    {
        // Both values start at -1, so nothing moves until LiftValue is changed.
        if(m_lastUpdatedLiftValue != LiftValue)
        {
            m_lastUpdatedLiftValue = LiftValue;
            LiftTransform.localPosition = new Vector3(0f, m_linkedObjHeight * LiftValue, 0f);
        }

    }

    public void Link(GameObject in_linkedObject)
    {
        UnLink();

        if (in_linkedObject != null)
        {
                in_linkedObject.transform.SetParent(LinkTransform);
                m_linkedObj = in_linkedObject;
                // The measured height is enlarged by 10 percent.
                float animMultiplier = 1.1f;
                m_linkedObjHeight = GetHeight(in_linkedObject.transform) * animMultiplier;
        }
    }

    public void UnLink()
    {
        if (m_linkedObj != null)
        {
                m_linkedObj.transform.SetParent(null, false);
                m_linkedObj.transform.position = Vector3.zero;
                m_linkedObj = null;
        }
    }

    public void OnDisable()
    {
        UnLink();
    }

    private float GetHeight(Transform in_objRootTransform)
    {
        Bounds m_bounds = new Bounds(in_objRootTransform.position, Vector3.zero);
        Renderer[] renderers = in_objRootTransform.gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            m_bounds.Encapsulate(renderers[i].bounds);
        }
        // Equals bounds max y minus pivot y: with min -1, max 3 and pivot 0, the size 4 minus 1
        // gives 3. An object with no renderers gives 0.
        return m_bounds.size.y - (in_objRootTransform.position.y - m_bounds.min.y);
    }
}
