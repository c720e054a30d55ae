/*
 * List of rows that are direct children of this object. AddItem instantiates a prefab as a row and
 * hands it its data through InitUIData. Rows that implement IScrollListItem are found by the key
 * their GetData returns (RemoveItem, SelectItem).
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class CommonScrollList : GameBehaviour
{
    /// <summary>
    /// Rows are taken off the list at once and destroyed at the end of the frame, so rows added in
    /// the same frame are the only ones found afterwards.
    /// </summary>
    public void Clear()
    {
        List<GameObject> rows = new List<GameObject>();
        foreach (Transform child in transform)
            rows.Add(child.gameObject);

        foreach (GameObject row in rows)
        {
            row.transform.SetParent(null);
            Destroy(row);
        }
    }

    public GameObject AddItem(string prefabName, object data = null)
    {
        GameObject obj = this.LoadPrefab(prefabName, transform);

        if (data != null)
            obj.SendMessage("InitUIData", data);

        return obj;
    }

    public void RemoveItem(object key)
    {
        IScrollListItem row = FindItem(key);
        if (row != null)
        {
            GameObject obj = (row as Component).gameObject;
            obj.transform.SetParent(null);
            Destroy(obj);
        }
    }

    public void SelectItem(object key)
    {
        IScrollListItem row = FindItem(key);
        if (row != null)
            row.SetSelect();
    }

    IScrollListItem FindItem(object key)
    {
        foreach (Transform child in transform)
        {
            IScrollListItem row = child.GetComponent<GameBehaviour>() as IScrollListItem;
            if (row != null && object.Equals(row.GetData(), key))
                return row;
        }
        return null;
    }
}
