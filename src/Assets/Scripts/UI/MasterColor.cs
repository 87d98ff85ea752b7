/*
 * Keeps a color whose alpha is pushed down to every UI element beneath this object. Init walks the
 * hierarchy and attaches a hidden SlaveAlpha to each CanvasRenderer it finds. Those components
 * subscribe to _onAlphaChange and call Refresh, which broadcasts the current color and alpha. A
 * static list of live instances lets RefreshAll re-broadcast every one of them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Assets.Scripts.UI
{
    public class MasterColor : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; filled in Awake and emptied in OnDestroy.
        /// </summary>
        private static List<MasterColor> _instances;

        private bool _isInit;

        [SerializeField]
        private Color _targetColor;
		public Color StartColor;
		
        public Action<float> _onAlphaChange;
        public Action<Color> _onColorChange;
        public static void RefreshAll()
        {
            if (_instances == null)
                return;
            for(int i = _instances.Count - 1; i >= 0; i--)
            {
                _instances[i].Refresh();
            }
        }

        public Color TargetColor
        {
            get { return _targetColor; }
        }
        
        void Awake()
        {
            if (_instances == null)
                _instances = new List<MasterColor>();
            _instances.Add(this);
        }

        void OnDestroy()
        {
            if (_instances == null)
                return;
            _instances.Remove(this);
        }

        void Start()
        {
            // Start re-runs Init even after an earlier lazy Init, so a SetColor made before Start
            // is replaced by StartColor.
            _isInit = false;
            Init();
        }

        public MasterColor SetColor(Color c)
        {
            _targetColor = c;
            Refresh();
            return this;
        }

        private void Init()
        {
            _targetColor = StartColor;
            // Set before Add because AddComponent runs the new SlaveAlpha's Awake, which calls
            // Refresh; this flag keeps that call from re-entering Init.
            _isInit = true;
            Add(transform);
            ProcessChildren(transform);
        }

        void ProcessChildren(Transform target)
        {
            foreach (Transform child in target)
            {
                // The continue also skips the recursion, so a tagged child's whole subtree is left
                // out.
                if (child.tag == "IgnoreSlaveColor")
                    continue;
                Add(child);
                ProcessChildren(child);
            }
        }

        void Add(Transform t)
        {
            var component = t.GetComponent<CanvasRenderer>();
            if (component)
            {
                var slave = t.GetComponent<SlaveAlpha>();
                if (!slave)
                {
                    slave = t.gameObject.AddComponent<SlaveAlpha>();
                    slave.hideFlags = HideFlags.HideAndDontSave;
                }
            }
        }

        public void Refresh()
        {
            if (!_isInit)
                Init();
            if (_onColorChange != null)
                _onColorChange(_targetColor);
            if (_onAlphaChange != null)
                _onAlphaChange(_targetColor.a);
        }
    }
}
