// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken, enabledCalled, started;

        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        internal void ResetState(GameObject go)
        {
            gameObject = go;
            awoken = enabledCalled = started = false;
            NewIdentity();
            AfterClone();
        }

        // Whether OnEnable/Start/Update apply (a Behaviour's enabled flag).
        internal virtual bool Enabled => true;
        // Per-frame work of an engine component (animation, audio), run after the coroutines.
        internal virtual void Tick() { }
        // An engine component's own reaction to being enabled (play on awake).
        internal virtual void OnEngineEnable() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => gameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal override bool Enabled => enabledFlag;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject is not null && gameObject.Live)
                {
                    if (value) EngineHost.Enable(this);
                    else EngineHost.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject is not null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        // The method named is found on the script (any access level) and may take one argument.
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Magic.Find(GetType(), methodName, value is null ? 0 : 1) ?? Magic.Find(GetType(), methodName, value is null ? 1 : 0);
            if (m is null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return EngineHost.StartCoroutine(this, Magic.Invoke(this, m, value) as IEnumerator, methodName);
        }

        public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(c => c.owner == this && c.methodName == methodName);
        public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => EngineHost.StopCoroutines(c => c.owner == this);

        // Invoke by name, in scaled time.
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Any repeatRate is accepted here, while Unity throws a UnityException for a rate that
            // is not zero but at most 0.00001, such as the -1 that Invoke passes to this stub.
            if (Magic.Find(GetType(), methodName, 0) is null) { Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called."); return; }
            EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, methodName = methodName, due = Time.timeAsDouble + time, rate = repeatRate });
        }
        public void CancelInvoke() => EngineHost.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName);
        public bool IsInvoking(string methodName) => EngineHost.invokes.Any(i => i.owner == this && i.methodName == methodName);
    }
}
