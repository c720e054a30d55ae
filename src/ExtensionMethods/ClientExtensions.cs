/*
 * Client-side extension methods: prefab loading, tab toggles, JSON text and the tutorial guide
 * step reached by a battle result.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace ExtensionMethods
{
    public static class ClientExtensions
    {
        /// <summary>
        /// With a parent the new object becomes its child at scale 1; without one it stays at the
        /// scene root for the caller to place.
        /// </summary>
        public static GameObject LoadPrefab(this MonoBehaviour self, string path, Transform parent = null)
        {
            GameObject obj = Object.Instantiate(Resources.Load(path)) as GameObject;
            if (parent != null)
            {
                obj.transform.SetParent(parent);
                obj.transform.localScale = Vector3.one;
            }
            return obj;
        }

        /// <summary>
        /// The tabs are the Toggle children of tabRoot; active is the first one that is on, or null.
        /// </summary>
        public static void GetActiveToggle(this GameObject tabRoot, out Toggle active)
        {
            active = null;
            foreach (Transform child in tabRoot.transform)
            {
                Toggle toggle = child.GetComponent<Toggle>();
                if (toggle != null && toggle.isOn)
                {
                    active = toggle;
                    return;
                }
            }
        }

        public static void SetToggleActive(this GameObject tabRoot, Toggle toggle)
        {
            if (toggle != null)
                toggle.isOn = true;
        }

        public static string ToJsonString(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Marks the tutorial guide step of a won battle as reached; it is kept across runs.
        /// </summary>
        public static void BattleResult(this Global global, eTutorialGuide guide)
        {
            string key = "TutorialGuide." + guide.ToString();
            if (PlayerPrefs.GetInt(key, 0) == 0)
            {
                PlayerPrefs.SetInt(key, 1);
                PlayerPrefs.Save();
            }
        }
    }
}
