using UnityEngine;

namespace RTEditor
{
    /// <summary>
    /// Represents the base of a mono singleton class. A mono singleton is a mono behavour instance that has unique persistence in the scene,
    /// which means that only 1 instance can exist in the scene at a given time. To create a mono singleton with this class simply derive from it by
    /// using a self-referential generic parameter (the name of the class that derives from this one), but <b>ensure that you remove the Awake() method</b>
    /// from the derived class - otherwise your singleton won't work. Note that null will be returned if more than 1 instance exist in the scene.
    /// </summary>
    /// <seealso cref="SingletonBase{T}"/>
    public class MonoSingletonBase<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        private static object _singletonLock = new object(); // Ensure that only 1 instance can be accessed at any given time

        /// <summary>
        /// Retrieves the unique instance of the singleton. Null is returned if more than 1 instance exist in the scene.
        /// </summary>
        /// <value>The instance.</value>
        public static T Instance
        {
            get
            {
                // Only a found instance is cached, so while none or several exist every access
                // rescans the scene. Unity's null check also treats a destroyed instance as null,
                // which forces a fresh search.
                if (_instance == null)
                {
                    lock (_singletonLock)
                    {
                        T[] instances = FindObjectsOfType(typeof(T)) as T[];

                        if (instances.Length == 0)
                            return null;

                        // Duplicates are never resolved by picking one; callers get null until
                        // exactly one instance remains.
                        if (instances.Length > 1)
                        {
                            if (Application.isEditor)
                                Debug.LogWarning("MonoSingleton<T>.Instance: Only 1 singleton instance can exist in the scene. Null will be returned.");

                            return null;
                        }

                        _instance = instances[0];
                    }
                }

                return _instance;
            }
        }
    }
}
