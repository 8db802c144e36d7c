// Stand-in for UnityEngine.ISerializationCallbackReceiver: Instantiate calls it on the source's components before it copies them and on the clone's after.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
