/*
 * Stand-in only (not a Unity API): what a host (the start example, the tests) uses to play Unity's part.
 *   Engine.RunFrame()                  one frame: calls queued for this frame, Start, Update, due Invokes,
 *                                      coroutines, iTween, LateUpdate, due Destroys, then a pending LoadLevel.
 *                                      Time advances by Engine.step (1/30 s) times Time.timeScale first.
 *   Engine.Reset()                     destroys every object (OnDisable/OnDestroy run), forgets prefabs and scenes,
 *                                      clears coroutines, invokes, tweens, time, PlayerPrefs cache, Errors, and
 *                                      the stand-in settings below (persistentDataPath is kept).
 *   Engine.RegisterPrefab(path, go)    Resources.Load(path) returns go. go becomes a template: out of the scene,
 *                                      no messages, not found; it counts as active, so Instantiate gives an active
 *                                      copy (Awake/OnEnable run on the copy). Build it inactive (SetActive(false)
 *                                      before adding components) so the template itself never wakes.
 *   Engine.RegisterScene(name, build)  Application.LoadLevel(name) runs build after clearing the old scene.
 *   Engine.Errors                      exceptions thrown by game code the engine called (messages, coroutines,
 *                                      tweens, queued calls); each is also logged.
 * Other stand-in-only settings: Application.persistentDataPath and Application.systemLanguage setters,
 * PlayGameServices.localPlayerId (sign-in), GoogleIAB.paid (store).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Engine
    {
        public static float step = 1f / 30f;
        public static List<Exception> Errors = new List<Exception>();

        internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static List<Action> later = new List<Action>();
        internal static Stopwatch clock = Stopwatch.StartNew();
        internal static bool inFrame;
        internal static string pendingLevel;

        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.asset = true;
            Rt.Sync(prefab);
            prefab.m_Active = true;
            prefabs[path] = prefab;
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // Runs action at the start of the next frame (plug-in callbacks that Unity delivers later).
        internal static void Later(Action action) { later.Add(action); }

        public static void RunFrame()
        {
            inFrame = true;
            Rt.frame++;
            Rt.delta = step * Rt.timeScale;
            Rt.now += Rt.delta;

            Action[] calls = later.ToArray();
            later.Clear();
            foreach (Action a in calls)
            {
                try { a(); }
                catch (Exception e) { Rt.Report(e); }
            }

            foreach (MonoBehaviour b in Rt.LiveBehaviours())
                if (b.live && !b.started) { b.started = true; Rt.Call(b, "Start", null, false); }
            foreach (MonoBehaviour b in Rt.LiveBehaviours())
                if (b.live && b.started) Rt.Call(b, "Update", null, false);

            foreach (Rt.Timer t in Rt.invokes.ToArray())
                if (Rt.now + Rt.Eps >= t.due)
                {
                    Rt.invokes.Remove(t);
                    if (!t.owner.destroyed && !Rt.Call(t.owner, t.method, null, false))
                        Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
                }

            foreach (Coroutine c in Rt.coroutines.ToArray())
            {
                if (!c.done && c.owner.destroyed) c.done = true;
                if (!c.done && Rt.Ready(c)) Rt.Step(c);
            }
            Rt.coroutines.RemoveAll(delegate(Coroutine c) { return c.done; });

            iTween.Tick();

            foreach (MonoBehaviour b in Rt.LiveBehaviours())
                if (b.live && b.started) Rt.Call(b, "LateUpdate", null, false);

            for (int i = 0; i < Rt.destroys.Count; )
            {
                KeyValuePair<Object, double> d = Rt.destroys[i];
                if (Rt.now + Rt.Eps >= d.Value) { Rt.destroys.RemoveAt(i); Rt.DestroyNow(d.Key); i = 0; }
                else i++;
            }

            inFrame = false;
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
        }

        // Application.LoadLevel: every root object not kept by DontDestroyOnLoad is destroyed.
        internal static void LoadLevel(string name)
        {
            foreach (GameObject g in Rt.objects.ToArray())
                if (g.transform.m_Parent == null && !g.keep && !g.asset) Rt.DestroyNow(g);
            Application.loadedLevelName = name;
            Action build;
            if (scenes.TryGetValue(name, out build)) build();
        }

        public static void Reset()
        {
            foreach (GameObject g in Rt.objects.ToArray())
                if (g.transform.m_Parent == null) Rt.DestroyNow(g);
            Rt.objects.Clear();
            Rt.coroutines.Clear();
            Rt.invokes.Clear();
            Rt.destroys.Clear();
            Rt.now = 0;
            Rt.frame = 0;
            Rt.delta = 0f;
            Rt.timeScale = 1f;
            iTween.Clear();
            prefabs.Clear();
            scenes.Clear();
            later.Clear();
            clock.Reset();
            clock.Start();
            inFrame = false;
            pendingLevel = null;
            Application.loadedLevelName = "";
            Application.systemLanguage = SystemLanguage.English;
            PlayerPrefs.Forget();
            Prime31.GoogleIAB.StandInReset();
            Errors.Clear();
        }
    }
}
