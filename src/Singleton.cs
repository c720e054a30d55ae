/*
 * Plain (non-MonoBehaviour) singleton: the first read of instance creates the object with new T().
 */
public class Singleton<T> where T : class, new()
{
    private static T m_Instance = null;

    public static T instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new T();
            }
            return m_Instance;
        }
    }
}
