/*
 * Stand-ins for the Unity-side plug-ins and services the game calls:
 *   Unity Ads (UnityEngine.Advertisements): not supported, never ready, shows nothing.
 *   Prime31 Google Play billing (GoogleIAB, GoogleIABManager): billing supported; the inventory holds the asked
 *     products and nothing owned; a purchase fails as not paid unless the stand-in-only GoogleIAB.paid is set.
 *   Prime31 Play Games sign-in (PlayGameServices, GPGManager): authenticate() signs in the player whose id is the
 *     stand-in-only PlayGameServices.localPlayerId, raising the success event at the start of the next frame.
 *   EMTransition (and namespace EM.MISC): a screen transition that calls its completion after `duration` game seconds.
 *   iTween: a tween waits delay + time of game time, then sets its end state (ValueTo sends the end value to its
 *     onupdate method) and calls oncomplete; StopByName drops it. No in-between values.
 *   ScrollSnapRect: a paged scroll view that raises onPageChanging when its page changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return false; } }
        public static bool isInitialized { get { return false; } }
        public static void Initialize(string appId, bool testMode) { }
        public static bool IsReady() { return false; }
        public static void Show(string zoneId, ShowOptions options) { }
    }
}

namespace Prime31
{
    public class GoogleSkuInfo
    {
        public string productId { get; internal set; }
        public string title { get; internal set; }
        public string price { get; internal set; }
        public string priceCurrencyCode { get; internal set; }
    }

    public class GooglePurchase
    {
        public enum GooglePurchaseState { Purchased }

        public string productId { get; internal set; }
        public GooglePurchaseState purchaseState { get; internal set; }
    }

    public static class GoogleIABManager
    {
        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
        public static Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static Action<string> consumePurchaseFailedEvent;
        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
        public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    }

    // Events are raised at once, on the caller's thread.
    public static class GoogleIAB
    {
        // Stand-in only: when true a purchase is paid and succeeds; otherwise it fails as not paid.
        public static bool paid;
        static int orders;

        internal static void StandInReset()
        {
            paid = false;
            GoogleIABManager.billingSupportedEvent = null;
            GoogleIABManager.billingNotSupportedEvent = null;
            GoogleIABManager.queryInventorySucceededEvent = null;
            GoogleIABManager.queryInventoryFailedEvent = null;
            GoogleIABManager.consumePurchaseSucceededEvent = null;
            GoogleIABManager.consumePurchaseFailedEvent = null;
            GoogleIABManager.purchaseSucceededEvent = null;
            GoogleIABManager.purchaseFailedEvent = null;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent = null;
            PlayGameServices.localPlayerId = PlayGameServices.DefaultPlayerId;
            GPGManager.authenticationSucceededEvent = null;
        }

        public static void enableLogging(bool shouldEnable) { }

        public static void init(string publicKey)
        {
            if (GoogleIABManager.billingSupportedEvent != null) GoogleIABManager.billingSupportedEvent();
        }

        public static void queryInventory(string[] skus)
        {
            List<GoogleSkuInfo> info = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                GoogleSkuInfo i = new GoogleSkuInfo();
                i.productId = sku;
                i.title = sku + " (Game)";
                i.price = "1.00";
                i.priceCurrencyCode = "USD";
                info.Add(i);
            }
            if (GoogleIABManager.queryInventorySucceededEvent != null)
                GoogleIABManager.queryInventorySucceededEvent(new List<GooglePurchase>(), info);
        }

        public static void purchaseProduct(string sku)
        {
            if (!paid)
            {
                // Google's "user canceled" response.
                if (GoogleIABManager.purchaseFailedEvent != null) GoogleIABManager.purchaseFailedEvent("Purchase not paid", 1);
                return;
            }
            orders++;
            string receipt = "{\"orderId\":\"GPA.0000-" + orders + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0,\"purchaseToken\":\"token-" + orders + "\"}";
            if (GoogleIABManager.purchaseCompleteAwaitingVerificationEvent != null)
                GoogleIABManager.purchaseCompleteAwaitingVerificationEvent(receipt, "signature-" + orders);
            if (GoogleIABManager.purchaseSucceededEvent != null) GoogleIABManager.purchaseSucceededEvent(Purchase(sku));
        }

        public static void consumeProduct(string sku)
        {
            if (GoogleIABManager.consumePurchaseSucceededEvent != null) GoogleIABManager.consumePurchaseSucceededEvent(Purchase(sku));
        }

        static GooglePurchase Purchase(string sku)
        {
            GooglePurchase p = new GooglePurchase();
            p.productId = sku;
            p.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
            return p;
        }
    }

    public static class GPGManager
    {
        public static Action<string> authenticationSucceededEvent;
    }

    public static class PlayGameServices
    {
        internal const string DefaultPlayerId = "local-player";

        // Stand-in only: the id of the player authenticate() signs in.
        public static string localPlayerId = DefaultPlayerId;

        public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews) { }

        public static void enableDebugLog(bool shouldEnable) { }

        // The game subscribes right after calling this, so the event comes on the next frame.
        public static void authenticate()
        {
            Engine.Later(delegate
            {
                if (GPGManager.authenticationSucceededEvent != null) GPGManager.authenticationSucceededEvent(localPlayerId);
            });
        }
    }
}

namespace EM.MISC
{
    // The game imports this namespace but uses nothing from it.
    public static class EMMiscPlaceholder
    {
    }
}

public class EMTransition : MonoBehaviour
{
    public delegate void onCompleteEvent();

    public float duration = 1f;

    public void SetGradationTexture(Texture2D tex) { }

    public void NormalPlay(onCompleteEvent onComplete) { StartCoroutine(Play(onComplete)); }

    public void FlipPlay(onCompleteEvent onComplete) { StartCoroutine(Play(onComplete)); }

    IEnumerator Play(onCompleteEvent onComplete)
    {
        yield return new WaitForSeconds(duration);
        if (onComplete != null) onComplete();
    }
}

public class ScrollSnapRect : MonoBehaviour
{
    public event Action<int> onPageChanging;

    // What the scene's page arrows and a swipe do.
    public void SetPage(int page)
    {
        if (onPageChanging != null) onPageChanging(page);
    }
}

public static class iTween
{
    class Tween
    {
        internal GameObject target;
        internal Hashtable args;
        internal bool move;
        internal float elapsed;
    }

    static List<Tween> tweens = new List<Tween>();

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void ValueTo(GameObject target, Hashtable args) { Add(target, args, false); }
    public static void MoveTo(GameObject target, Hashtable args) { Add(target, args, true); }
    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }

    // Ends where the object is now.
    public static void MoveFrom(GameObject target, Vector3 position, float time) { MoveTo(target, target.transform.position, time); }

    // A shake ends where it started: nothing to do.
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { }

    public static void StopByName(GameObject target, string name)
    {
        tweens.RemoveAll(delegate(Tween t) { return t.target == target && name.Equals(t.args["name"]); });
    }

    static void Add(GameObject target, Hashtable args, bool move)
    {
        Tween t = new Tween();
        t.target = target;
        t.args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);   // the game writes "isLocal"
        t.move = move;
        tweens.Add(t);
    }

    static float Get(Hashtable args, string key, float value) { return args.Contains(key) ? Convert.ToSingle(args[key]) : value; }

    internal static void Clear() { tweens.Clear(); }

    // Called once a frame by Engine.RunFrame; a tween on an inactive object waits.
    internal static void Tick()
    {
        foreach (Tween t in tweens.ToArray())
        {
            if (t.target == null) { tweens.Remove(t); continue; }
            if (!t.target.activeInHierarchy || !tweens.Contains(t)) continue;
            t.elapsed += Time.deltaTime;
            if (t.elapsed + 1e-5f < Get(t.args, "delay", 0f) + Get(t.args, "time", 1f)) continue;
            tweens.Remove(t);
            Finish(t);
        }
    }

    static void Finish(Tween t)
    {
        Hashtable a = t.args;
        if (t.move)
        {
            Transform tr = t.target.transform;
            bool local = a["islocal"] is bool && (bool)a["islocal"];
            Vector3 p = local ? tr.localPosition : tr.position;
            if (a.Contains("position")) p = (Vector3)a["position"];
            p.y = Get(a, "y", p.y);
            if (local) tr.localPosition = p; else tr.position = p;
        }
        else if (a.Contains("onupdate"))
            t.target.Deliver((string)a["onupdate"], a["to"], true);
        if (a.Contains("oncomplete"))
        {
            GameObject receiver = a["oncompletetarget"] as GameObject;
            (receiver != null ? receiver : t.target).Deliver((string)a["oncomplete"], null, false);
        }
    }
}
