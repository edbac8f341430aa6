/*
 * Gives lazy access to a single MonoBehaviour of type T. The first read finds one in the scene or
 * creates a persistent GameObject that holds a new T. Once an instance of this base class is
 * destroyed, Instance returns null for that T from then on.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static object _lock = new object();
    /// <summary>
    /// This flag is separate for each T and is never reset, so after any OnDestroy every later read
    /// returns null.
    /// </summary>
    static bool applicationIsQuitting = false;

    static T _instance;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // If there are duplicates, it logs an error and returns whichever object
                    // FindObjectOfType picked.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Something went really wrong " +
                            " - there should never be more than 1 singleton!" +
                            " Reopening the scene might fix it.");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        // Only created instances survive scene loads. Objects found in the scene
                        // are not marked to persist.
                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }
    }

    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
