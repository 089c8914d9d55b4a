/*
 * Tilts a RectTransform to follow pointer movement and eases it back to level once the pointer
 * stops. OnPointerMove adds to clamped X and Y angles and sets _isMoving. The shared updater calls
 * OnUpdate every frame, and OnUpdate lerps the angles toward zero only on frames where no move
 * event set the flag. It then clears the flag.
 */
using Allavex.Framework.TaskWrappers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Allavex.VRWARE.Cloud.Launcher
{
    public class GP_SpecialItemRotateEffect : MonoBehaviour, IPointerMoveHandler, GP_IUniUpdate
    {
        [SerializeField]
        private Vector3 _maxRotation;

        [SerializeField]
        private Vector3 _minRotation;

        [SerializeField]
        private float _sensitivity;

        [SerializeField]
        private float _returnSpeed;

        [SerializeField]
        private RectTransform _target;

        /// <summary>
        /// Accumulated tilt in degrees, kept within the min/max X and Y limits. The Z angle is
        /// always zero.
        /// </summary>
        private float _rotationX;

        private float _rotationY;

        private bool _isMoving;

        private void Awake()
        {
            GP_UniUpdater.AddUpdateTarget(this);
        }

        private void OnDestroy()
        {
            GP_UniUpdater.RemoveUpdateTarget(this);
        }

        public void OnFixedUpdate()
        {

        }

        public void OnLateUpdate()
        {
        }

        public void OnUpdate()
        {
            if (!_isMoving)
            {
                // With deltaTime 0.016 and _returnSpeed 5, the factor is 0.08, so each frame
                // removes 8% of the remaining angle. This gives a smooth decay, and Mathf.Lerp
                // clamps factors above 1, which snaps the angle straight to zero.
                _rotationX = Mathf.Lerp(_rotationX, 0, Time.deltaTime * _returnSpeed);
                _rotationY = Mathf.Lerp(_rotationY, 0, Time.deltaTime * _returnSpeed);
                _target.localRotation = Quaternion.Euler(_rotationX, _rotationY, 0);
            }

            // Reset every frame so the return starts on the first frame that has no move event.
            _isMoving = false;
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            _isMoving = true;

            // Vertical movement tilts around X with its sign inverted, and horizontal movement
            // tilts around Y. For example, delta (10, 4) at sensitivity 0.5 changes X by -2 and Y
            // by +5.
            _rotationX -= eventData.delta.y * _sensitivity;
            _rotationY += eventData.delta.x * _sensitivity;

            // Only the x and y components of the limit vectors are used.
            _rotationX = Mathf.Clamp(_rotationX, _minRotation.x, _maxRotation.x);
            _rotationY = Mathf.Clamp(_rotationY, _minRotation.y, _maxRotation.y);

            _target.localRotation = Quaternion.Euler(_rotationX, _rotationY, 0);
        }
    }
}
