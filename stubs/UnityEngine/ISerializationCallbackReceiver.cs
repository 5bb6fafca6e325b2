// Stand-in for the Unity engine's ISerializationCallbackReceiver: called around the copies Instantiate makes and after scene/prefab builds.
namespace UnityEngine
{
    /// <summary>
    /// Lets an object prepare its fields before serialization and rebuild its state after deserialization.
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        /// <summary>Called before the object's fields are read.</summary>
        void OnBeforeSerialize();

        /// <summary>Called after the object's fields have been written.</summary>
        void OnAfterDeserialize();
    }
}
