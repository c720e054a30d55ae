// Plays Unity's part for the title scene (there are no scene or prefab files): the settings a run needs, the
// objects the scene holds for the code to find, and the prefabs the title flow opens. Used by Program and the tests.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Prime31;

public static class TitleScene
{
    // The persistent data folder, the auth server address (read by NetworkBehaviour.ConnectAuth) and the
    // player the sign-in stand-in signs in. Call after Engine.Reset, before Build.
    public static void Settings(string dataPath, string ip, int port, string playerId)
    {
        Application.persistentDataPath = dataPath;
        PlayerPrefs.SetString("AuthServerIP", ip);
        PlayerPrefs.SetInt("AuthServerPort", port);
        PlayGameServices.localPlayerId = playerId;
    }

    // The prefabs the title flow opens: the loading indicator's particles, the nickname popup, the
    // message popup (errors, a taken name) and the auth server's notice popup (a MessagePopup too).
    public static void RegisterPrefabs()
    {
        Prefab("Prefabs/LoadIndicator", typeof(ParticleSystem));
        Popup<CreateNickPopup>("Prefabs/CreateNickPopup", "inputField");
        Popup<MessagePopup>("Prefabs/MessagePopup", "contents", "textConfirmBtn");
        Popup<MessagePopup>("Prefabs/NoticePopup", "contents", "textConfirmBtn");
    }

    // The scene's objects: the TitleMenu with what its code looks up, and the TransitionManager with its two
    // transitions. The TitleMenu wakes (Awake) here.
    public static TitleMenu Build()
    {
        GameObject tm = Inactive("TransitionManager");
        TransitionManager transitions = tm.AddComponent<TransitionManager>();
        transitions.transition1 = Child(tm, "transition1", typeof(EMTransition)).GetComponent<EMTransition>();
        transitions.transition2 = Child(tm, "transition2", typeof(EMTransition)).GetComponent<EMTransition>();
        transitions.transition1.gameObject.SetActive(false);
        transitions.transition2.gameObject.SetActive(false);
        tm.SetActive(true);

        GameObject root = Inactive("TitleMenu");
        TitleMenu title = root.AddComponent<TitleMenu>();
        root.AddComponent<ToggleGroup>();
        title.objCanvas = root.AddComponent<CanvasGroup>();
        title.objCanvas.alpha = 0f;   // faded in once logged in
        title.objCanvas.interactable = false;
        title.textVer = Child(root, "VersionText", typeof(Text)).GetComponent<Text>();
        Child(root, "ProcessText", typeof(Text));
        Child(Child(root, "ServerSelectPanel"), "ServerList", typeof(CommonScrollList));
        Child(root, "TouchToStartPanel").SetActive(false);
        root.SetActive(true);
        return title;
    }

    // A new inactive root object, so its components do not wake before it is complete.
    public static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // A child object with components (added after parenting, so they wake with the parent).
    public static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        foreach (Type type in types)
            go.AddComponent(type);
        return go;
    }

    // Registers a prefab (an inactive object with the given components) under its Resources path.
    public static GameObject Prefab(string path, params Type[] types)
    {
        GameObject go = Inactive(path.Substring(path.LastIndexOf('/') + 1));
        foreach (Type type in types)
            go.AddComponent(type);
        Engine.RegisterPrefab(path, go);
        return go;
    }

    // Registers a popup prefab: Canvas and CanvasGroup (PopupManager needs them), the popup's component, and a
    // child per named field of it holding a component of the field's type (Text, InputField, ...).
    public static T Popup<T>(string path, params string[] fields) where T : Component
    {
        T c = Prefab(path, typeof(Canvas), typeof(CanvasGroup), typeof(T)).GetComponent<T>();
        Fields(c, fields);
        return c;
    }

    // Fills the named fields of a component with new children named after them.
    public static void Fields(Component c, params string[] fields)
    {
        foreach (string name in fields)
        {
            FieldInfo f = c.GetType().GetField(name);
            GameObject child = Child(c.gameObject, name);
            f.SetValue(c, child.AddComponent(f.FieldType));
        }
    }

    // The popup on top of the PopupManager's stack, or null.
    public static PopupWindow TopPopup()
    {
        PopupWindow top = null;
        foreach (Transform t in Immortal<PopupManager>.instance.transform)
        {
            PopupWindow p = t.GetComponent<PopupWindow>();
            if (p != null && t.gameObject.activeInHierarchy)
                top = p;
        }
        return top;
    }

    // The texts a popup shows, one a line.
    public static string PopupText(PopupWindow popup)
    {
        List<string> lines = new List<string>();
        foreach (Text text in popup.GetComponentsInChildren<Text>())
        {
            if (text.text.Length > 0)
                lines.Add(text.text);
        }
        return string.Join("\n", lines.ToArray());
    }
}
