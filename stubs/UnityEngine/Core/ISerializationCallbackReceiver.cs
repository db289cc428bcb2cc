// Stands in for the Unity engine: ISerializationCallbackReceiver, called around Instantiate's copy of a script's fields.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
