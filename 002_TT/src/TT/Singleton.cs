namespace TT
{
    /// <summary>
    /// The one shared instance of T, created on first use; safe to reach from any thread.
    /// </summary>
    public static class Singleton<T> where T : class, new()
    {
        private static readonly object syncRoot = new object();
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new T();
                        }
                    }
                }
                return instance;
            }
        }
    }
}
