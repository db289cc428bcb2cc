/*
 * Base for effect components that follow target transforms. An owner calls SetTransformInstance to
 * record each target along with the ancestors between it and the particle root. That call then
 * runs InitImpl. From then on, Update runs UpdateImpl every frame, and StopUpdateImpl runs once
 * right after the first of those updates. Subclasses use GetLocalPos and GetRotateAxis to turn the
 * recorded targets into positions and rotations local to this object.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BasicEffectGetterBase : MonoBehaviour
{
    /// <summary>
    /// For each target the walk collects its ancestors below the particle root and then reverses
    /// them into root-first order, e.g. root R &gt; A &gt; B &gt; T yields [A, B] for T; the target
    /// itself is stored separately.
    /// </summary>
    public void SetTransformInstance(Transform in_particleRoot, Transform[] in_transform)
    {
        if(in_transform.Length > 0)
        {
            m_thisTransform = this.transform;
            m_helpers = new InstanceTransformHelperStruct[in_transform.Length];
            for (int i = 0, count = in_transform.Length; i < count; ++i)
            {
                var tr = in_transform[i];
                Transform parent = null;
                var parentHierarchy = new List<Transform>(4);
                while (true)
                {
                    parent = tr.parent;
                    if (parent == null)
                        break;
                    if (parent == in_particleRoot)
                        break;

                    tr = parent;
                    parentHierarchy.Add(tr);
                }

                m_helpers[i].instancePlaceTransform = in_transform[i];

                parentHierarchy.Reverse();
                m_helpers[i].transformHierarchy = parentHierarchy.ToArray();
            }
        }
        // Initialisation is marked and InitImpl is called even when the array is empty, so no
        // helpers exist then.
        m_isInited = true;
        InitImpl();
    }

    void Start()
    {
       
    }

    void Update()
    {
        if(m_isInited)
        {
            UpdateImpl();

            // The flag starts false, so StopUpdateImpl fires exactly once, on the first
            // initialised frame.
            if(m_AABB_IsUpdate == false)
            {
                m_AABB_IsUpdate = true;
                StopUpdateImpl();
            }
        }
    }

    protected virtual void InitImpl()
    {
    }

    protected virtual void UpdateImpl()
    {
    }

    protected virtual void StopUpdateImpl()
    {
    }

    protected Vector3 GetLocalPos(Transform in_transform)
    {
        return m_thisTransform.InverseTransformPoint(in_transform.position);
    }

    /// <summary>
    /// The local rotations are composed from the root side down and then the target's own;
    /// transformHierarchy must hold at least one entry or indexing element 0 throws.
    /// </summary>
    protected void GetRotateAxis(ref Transform in_transform, ref Transform[] transformHierarchy, out float out_angle, out Vector3 out_axis)
    {
        Quaternion finalQuaternion = transformHierarchy[0].localRotation;
        for(int i = 1, count = transformHierarchy.Length; i < count; ++i)
        {
            finalQuaternion *= transformHierarchy[i].localRotation;
        }

        finalQuaternion *= in_transform.localRotation;

        finalQuaternion.ToAngleAxis(out out_angle, out out_axis);
    }

    protected Transform m_thisTransform;
    protected struct InstanceTransformHelperStruct
    {
        public Transform instancePlaceTransform;
        public Transform[] transformHierarchy;
    }
    protected InstanceTransformHelperStruct[] m_helpers;

    private bool m_isInited;
    private bool m_AABB_IsUpdate;
}
