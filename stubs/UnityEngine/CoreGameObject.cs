// Stand-in for Unity's engine (UnityEngine): GameObject, the holder of components in the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        private bool _activeSelf = true;

        // Set by Resources.Register: a prefab that never runs and is never found in the scene.
        internal bool IsAsset;

        // Set while the object is being destroyed: it counts as inactive but is not yet null.
        internal bool Destroying;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            EngineLoop.Register(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            _activeSelf && !Destroying && !IsDestroyed && (transform.parent is null ? !IsAsset : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy)
            {
                EngineLoop.ActivationChanged(this, !was);
            }
        }

        // Used by Resources.Register and cloning: set the flag without running anything.
        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform))
                {
                    var replacement = (Transform)Activator.CreateInstance(type, true);
                    int index = ComponentList.IndexOf(transform);
                    ComponentList.RemoveAt(index);
                    replacement.Attach(this, index);
                    transform.MoveTo(replacement);
                    transform.IsDestroyed = true;
                    transform = replacement;
                }
                return transform;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) is null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            // No check for DisallowMultipleComponent, so a second component of the same type is
            // always added, where Unity refuses it, logs an error and returns null.
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Cloner.FillSerialized(component);
            EngineLoop.Added(component);
            return component;
        }

        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type) =>
            ComponentList.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);

        public Component[] GetComponents(Type type) => ComponentList.Where(type.IsInstanceOfType).ToArray();

        public T[] GetComponents<T>() => ComponentList.OfType<T>().ToArray();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(this, type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        private static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.ComponentList.Where(type.IsInstanceOfType));
            foreach (Transform child in go.transform.Children.ToArray())
            {
                CollectInChildren(child.gameObject, type, includeInactive, found);
            }
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                Component found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(type) : null;
                if (!(found is null))
                {
                    return found;
                }
            }
            return null;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>
        /// Inactive objects still receive the message in this stub, whereas Unity sends no messages
        /// to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!EngineLoop.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        internal override void DestroyNow()
        {
            if (IsDestroyed || Destroying)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            Destroying = true;
            if (wasActive)
            {
                EngineLoop.ActivationChanged(this, false);
            }
            DestroyTree();
            transform.Detach();
        }

        private void DestroyTree()
        {
            foreach (Component c in ComponentList.ToArray())
            {
                c.DestroyNow();
            }
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            IsDestroyed = true;
            transform.IsDestroyed = true;
        }
    }
}
