/*
 * Resizes this RectTransform to follow another object's rect plus padding, rechecking on each slow
 * update and writing only when the size changes.
 */
using UnityEngine;

namespace Assets.UI
{
    public class SlaveSize : SlowUpdater
    {
        public GameObject Master;
        private RectTransform _transform;
        private RectTransform _masterTransform;
        public Vector2 Padding;

        private Vector2 _lastSize;

        void Awake()
        {
            _transform = GetComponent<RectTransform>();
            _masterTransform = Master.GetComponent<RectTransform>();
        }

        public override float SlowUpdate(float tickSizes)
        {
            var masterRect = _masterTransform.rect;
            // Only the master's x scale multiplies both axes: a 100x40 master with padding (10,10)
            // and scale 2 gives 220x100.
            var newSizeDelta = new Vector2(masterRect.width + Padding.x, masterRect.height + Padding.y)*
                               _masterTransform.localScale.x;
            if (newSizeDelta != _lastSize)
            {
                _transform.sizeDelta = newSizeDelta;
                _lastSize = newSizeDelta;
            }
            return 20f;
        }
    }

}
