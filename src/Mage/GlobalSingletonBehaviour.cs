using UnityEngine;

/// <summary>
/// One live T for the whole app: found in the scene or created on first use, and kept across scenes.
/// </summary>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : GlobalSingletonBehaviour<T>
{
    protected static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                // AddComponent runs Awake at once, and Awake sets _instance.
                if (_instance == null) new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = (T)this;
        DontDestroyOnLoad(gameObject);
        DoAwake();
    }

    void OnDestroy()
    {
        // A destroyed duplicate leaves the kept instance alone.
        if (_instance != this) return;
        DoDestroy();
        _instance = null;
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void DoDestroy()
    {
    }
}
