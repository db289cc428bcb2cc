/*
 * Picks a weighted random integer and writes it to an Animator int parameter each time the
 * attached state is entered. The first entry hashes IntPropertyName and turns the weights into
 * cumulative interval ends. Later entries reuse these, so weight edits made after that are not
 * seen.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetRandomState_SMB : StateMachineBehaviour
{
    [System.Serializable]
    public class StateWeightPair
    {
        public int TargetValue = 0;
        public int Weight = 0;
        
        private int m_intervalEndsAt;
        public int IntervalEndsAt
        {
            get { return m_intervalEndsAt; }
            set { m_intervalEndsAt = value; }
        }
    }

    public string IntPropertyName;
    public List<StateWeightPair> ElementsList = null;

    private bool m_isInit = false;
    private int m_propertyID = 0;
    private int m_sumWeight = 0;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(!m_isInit)
        {
            m_isInit = true;

            m_propertyID = Animator.StringToHash(IntPropertyName);
            for(int i = 0; i < ElementsList.Count; ++i)
            {
                StateWeightPair element = ElementsList[i];
                m_sumWeight += element.Weight;
                element.IntervalEndsAt = m_sumWeight;
            }
        }
        
        // Rolls 1 to the weight sum inclusive. Weights 2 and 3 give ends 2 and 5, and a roll of 3
        // passes the first end and stops at the second, selecting its TargetValue.
        int weight = UnityEngine.Random.Range(1, m_sumWeight + 1);
        // An empty list leaves -1. If the roll exceeds every end (sum 0, where Range returns 1),
        // the last element's value is used.
        int valueToSet = -1;
        
        for(int i = 0; i < ElementsList.Count; ++i)
        {
            StateWeightPair element = ElementsList[i];
            valueToSet = element.TargetValue;
            if(weight <= element.IntervalEndsAt)
            {
                break;
            }
        }

        animator.SetInteger(m_propertyID, valueToSet);
    }
}
