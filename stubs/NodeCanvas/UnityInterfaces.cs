// Stand-in for UnityEngine.ISerializationCallbackReceiver: the interface only; nothing calls it.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
