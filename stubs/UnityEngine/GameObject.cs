// Stand-in for UnityEngine.GameObject: components, activation, layer, tag, scene and messages sent by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using Stubs;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelf = true;
        internal SceneData Scene;

        /// <summary>
        /// Any int is kept here; Unity refuses layers outside 0 to 31 and logs an error instead.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept here; Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Register(this, components != null && components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            if (components != null)
                foreach (var t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)Components[0]; } }
        public bool activeSelf { get { return ActiveSelf; } }
        public bool activeInHierarchy { get { return Scene != null && !Scene.IsAsset && ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Scene scene { get { return new Scene(Scene == null || Scene.IsAsset ? 0 : Scene.Handle); } }

        public void SetActive(bool value) { Engine.SetActive(this, value); }
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return Components.Where(c => c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Descendants(includeInactive).SelectMany(g => g.Components).Where(c => c is T).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveSelf) yield break;
            yield return this;
            foreach (var child in transform.Children.ToList())
                foreach (var g in child.gameObject.Descendants(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Messages.Send(new[] { this }, methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Messages.Send(Descendants(false).ToList(), methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
    }
}
