/*
 * Subclasses override the empty lifecycle hooks and call SetDirty to request a refresh, so the
 * next LateUpdate runs DirtyUpdate once and clears the flag.
 */
using UnityEngine;

public class GameBehaviour : MonoBehaviour
{
    
    protected bool isDirty { get; set; }

    protected virtual void Awake()
    {

    }
    
    protected virtual void Start()
    {

    }
    
    protected virtual void OnEnable()
    {
    }
    
    protected virtual void OnDisable()
    {
    }
    
    protected virtual void Update()
    {
    }
    
    protected virtual void FixedUpdate()
    {
    }

    /// <summary>
    /// An override that skips base.LateUpdate stops DirtyUpdate from ever running.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if(isDirty)
        {
            DirtyUpdate();
            // Cleared after DirtyUpdate, so a SetDirty call made inside DirtyUpdate is lost.
            SetDirty(false);
        }
    }

    public void SetActive(bool bActive)
    {
        this.gameObject.SetActive(bActive);
    }

    public virtual void InitUIData(object obj)
    {

    }

    public virtual GameObject FindComponentInChild(string name)
    {
        // Passing true includes inactive children, and the results also include this object's own
        // transform; the first name match is returned.
        Transform[] children = this.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            if(child.name == name)
            {
                return child.gameObject;
            }
        }

        return null;
    }

    public virtual T FindComponentInChild<T>(string name) where T : Component
    {
        GameObject go = this.FindComponentInChild(name);
        if(go != null)
        {
            // Gives null when the named object exists but has no T.
            return go.GetComponent<T>();
        }
        
        return null;
    }

    protected void SetDirty(bool bDirty = true)
    {
        isDirty = bDirty;
    }

    protected virtual void DirtyUpdate()
    {

    }
}
