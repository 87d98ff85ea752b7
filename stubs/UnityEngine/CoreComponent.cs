// Stand-in for Unity's engine (UnityEngine): Component and Behaviour, the parts attached to a GameObject.
using System;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        /// <summary>
        /// Without a GameObject this gives null, a case Unity never has, since every component
        /// there belongs to a GameObject.
        /// </summary>
        public Transform transform => _gameObject?.transform;

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        internal void Attach(GameObject go, int index = -1)
        {
            _gameObject = go;
            go.ComponentList.Insert(index < 0 ? go.ComponentList.Count : index, this);
        }

        internal override string GetName() => _gameObject is null ? base.GetName() : _gameObject.name;

        internal override void SetName(string value)
        {
            if (_gameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                _gameObject.name = value;
            }
        }

        internal override void DestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            EngineLoop.Removing(this);
            _gameObject.ComponentList.Remove(this);
            IsDestroyed = true;
        }

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }
}
