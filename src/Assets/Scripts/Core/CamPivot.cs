using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// The first-person eye point of a player. It drops as the crouch height falls from 1 to 0 and
    /// slides by SightedOffset while a weapon is sighted.
    /// </summary>
    public class CamPivot : MonoBehaviour
    {
        public float CrouchDrop = 0.7f;
        public Vector3 SightedOffset = new Vector3(0, 0, 0.1f);

        private Vector3 _standingPosition;
        private float _crouchHeight = 1;
        private float _sightedAmount;

        private void Awake()
        {
            _standingPosition = transform.localPosition;
        }

        public void SetCrouchHeight(float crouchHeight)
        {
            _crouchHeight = crouchHeight;
            UpdatePosition();
        }

        public void SetSightedAmount(float sightedAmount)
        {
            _sightedAmount = sightedAmount;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            transform.localPosition = _standingPosition + Vector3.down * (CrouchDrop * (1 - _crouchHeight)) + SightedOffset * _sightedAmount;
        }
    }
}
