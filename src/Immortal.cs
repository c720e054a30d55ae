/*
 * Keeps one game object alive across scene loads in two ways. The plain Immortal compares objects
 * by name at Awake. Immortal<T> is a lazily found or created singleton: the first instance to run
 * Init becomes the instance and is marked DontDestroyOnLoad, and any later instance destroys its
 * own game object.
 */
using UnityEngine;

public class Immortal : MonoBehaviour
{
    protected void SetImmortal()
    {
        string name_another = gameObject.name;
        // The rename stops GameObject.Find from returning this object, so a hit means another
        // object already has the name, and this one is destroyed.
        gameObject.name += "dummy";
        GameObject another = GameObject.Find(name_another);
        if (null != another)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            gameObject.name = name_another;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Awake()
    {
        SetImmortal();
    }
}


public class Immortal<T> : MonoBehaviour where T : Immortal<T>
{
    private static T m_Instance = null;

    public int InstanceID;

    public Transform transform { get; private set; }
    public GameObject gameObject { get; private set; }

    static bool canCreate = true;

    public static T instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType(typeof(T)) as T;
                if (m_Instance == null)
                {
                    // Cleared in OnApplicationQuit, so access during shutdown returns null instead
                    // of creating a new object.
                    if (canCreate == true)
                    {
                        // Adding T through the GameObject constructor runs its Awake, whose Init
                        // assigns this same component to m_Instance.
                        m_Instance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>();
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    m_Instance.Init();
                }
            }
            return m_Instance;
        }
    }

    public virtual void Awake()
    {
        Init();
    }

    protected virtual void Init()
    {
        if (m_Instance == null)
        {
            transform = base.transform;
            gameObject = base.gameObject;
            InstanceID = GetInstanceID();
            m_Instance = this as T;

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (m_Instance != this)
            {
                DestroyImmediate(base.gameObject);
            }
        }
    }

    void OnApplicationQuit()
    {
        canCreate = false;
    }
}
