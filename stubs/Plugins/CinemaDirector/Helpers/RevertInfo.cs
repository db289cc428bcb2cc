// Stands in for CinemaDirector's RevertInfo: a member of an object and the value it held before an item changed it.
using UnityEngine;

namespace CinemaDirector.Helpers
{
    public class RevertInfo
    {
        private MonoBehaviour owner;
        private object target;
        private string memberName;
        private object value;

        public RevertInfo(MonoBehaviour owner, object target, string memberName, object value)
        {
            this.owner = owner;
            this.target = target;
            this.memberName = memberName;
            this.value = value;
        }
    }
}
