// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lookups, enabled and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject Owner;

        public GameObject gameObject { get { return Owner; } }
        public Transform transform { get { return Owner.transform; } }
        public override string name { get { return Owner != null ? Owner.name : base.name; } set { if (Owner != null) Owner.name = value; else base.name = value; } }
        public string tag { get { return Owner.tag; } set { Owner.tag = value; } }
        public bool CompareTag(string t) { return Owner.CompareTag(t); }

        public T GetComponent<T>() { return Owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return Owner.GetComponent(type); }
        public T[] GetComponents<T>() { return Owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return Owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Owner.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Owner.SendMessage(methodName, value, options); }
        /// <summary>
        /// Unity also has overloads that take a parameter, but this stub takes only the method name
        /// and options.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Owner.BroadcastMessage(methodName, options); }
    }

    public partial class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] internal bool Awoken, EnabledCalled, Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && EnabledCalled; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        /// <summary>
        /// Only a Coroutine handle is taken here, while Unity can also stop a routine given by its
        /// IEnumerator or its method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }
    }
}
