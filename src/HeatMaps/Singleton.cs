/*
 * Lazily creates one instance of T per closed generic type, using double-checked locking on a
 * volatile field. Creation throws if T has any public constructor, and otherwise calls a
 * non-public parameterless constructor through Activator. DestroyInstance clears the instance
 * under the same lock, so the next Instance access creates a fresh one.
 */
using System;

namespace HeatMaps
{
    public class Singleton<T> where T : class
    {
        private static volatile T _instance;
        private static object _syncRoot = new object();

        public static T Instance
        {
            get
            {
                if (Singleton<T>._instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (Singleton<T>._instance == null)
                        {
                            Type t = typeof(T);
                            // GetConstructors returns only public constructors, so T must declare
                            // its constructors non-public.
                            if (t.GetConstructors().Length != 0)
                            {
                                throw new InvalidOperationException(
                                  string.Format("{0} has at least one accessible ctor making it impossible to enforce singleton behavior",
                                  t.Name));
                            }
                            Singleton<T>._instance = (T)Activator.CreateInstance(t, true);
                        }
                    }
                }
                return Singleton<T>._instance;
            }
        }

        public static void DestroyInstance()
        {
            lock (_syncRoot)
                Singleton<T>._instance = default(T);
        }
    }
}
