namespace RTEditor
{
    /// <summary>
    /// Represents the base class for creating singleton-type instances based on standard classes.
    /// </summary>
    public abstract class SingletonBase<T> where T : class, new()
    {
        /// <summary>
        /// Stores the one and only instance that will be used by the class.
        /// </summary>
        private static T _instance = new T();

        /// <summary>
        /// Protected constructor to ensure that developer will derive from this base class in order to use it.
        /// </summary>
        protected SingletonBase()
        {
        }

        /// <summary>
        /// Returns the instance that is shared between all other instances of the same class type.
        /// </summary>
        /// <value>The instance.</value>
        public static T Instance { get { return _instance; } }
    }
}
