/*
 * Models a breakable side mirror that stays parented to the car until something hits it. On a hit
 * it detaches, falls under gravity and reports a Mirror penalty through GameManager.
 * InitializeMirror must run first; it records the parent, the resting pose and whether the child
 * MeshCollider starts as a trigger, and ResetMirror restores exactly that. Rewinding follows a
 * fixed order: FlashbackStart makes the rigidbody kinematic, Flashback places the mirror attached
 * or detached for each recorded frame, and FlashbackFinish returns it to physics.
 */
namespace Cars
{
    using UnityEngine;

    using Base;
    using Stages;

    public class CarMirror : BaseBehaviour
    {
        GameManager _gameManager;
        Rigidbody _rigidbody;
        Vector3 _initialPosition;
        Quaternion _initialRotation;
        /// <summary>
        /// Once true, later collisions and triggers are ignored, so each break raises only one
        /// penalty.
        /// </summary>
        bool _broken;
        Transform _transform;
        Transform _parent;
        MeshCollider _mirrorCollider;
        /// <summary>
        /// The collider's trigger flag as authored, restored on reset. It stays false when there is
        /// no MeshCollider.
        /// </summary>
        bool _isTrigger;


        public bool Broken
        {
            get { return _broken; }
        }

        /// <summary>
        /// A detached mirror has no parent, so this local pose then equals its world pose.
        /// Flashback applies recorded values the same way.
        /// </summary>
        public Vector3 Position
        {
            get { return _transform.localPosition; }
        }

        public Quaternion Rotation
        {
            get { return _transform.localRotation; }
        }


        public void InitializeMirror(GameManager gm, Transform parent)
        {
            _gameManager = gm;
            _parent = parent;
            _transform = transform;
            _rigidbody = rigidbody;
            _initialPosition = transform.localPosition;
            _initialRotation = transform.localRotation;
            _broken = false;

            // Can be null. ResetMirror and OnTriggerEnter touch the collider only when _isTrigger
            // is set, and that can be true only if a collider was found.
            _mirrorCollider = _transform.gameObject.GetComponentInChildren<MeshCollider>();

            if (_mirrorCollider != null)
            {
                _isTrigger = _mirrorCollider.isTrigger;
            }
        }

        public void ResetMirror()
        {
            _broken = false;

            if (_isTrigger)
            {
                _mirrorCollider.isTrigger = true;
            }

            // Reattaching before the pose is written makes the initial local values relative to
            // the car again.
            _transform.parent = _parent;
            _rigidbody.useGravity = false;
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
            _rigidbody.drag = 0f;
            _rigidbody.angularDrag = 0f;

            _transform.localPosition = _initialPosition;
            _transform.localRotation = _initialRotation;
        }

        public void FlashbackStart()
        {
            _rigidbody.useGravity = false;
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
            _rigidbody.drag = 0f;
            _rigidbody.angularDrag = 0f;

            // Kinematic mode keeps physics from overwriting the poses that Flashback applies.
            _rigidbody.isKinematic = true;
        }

        public void Flashback(Vector3 pos, Quaternion rot, bool broken)
        {
            if (broken)
            {
                if (_mirrorCollider != null)
                {
                    _mirrorCollider.isTrigger = false;
                }

                // With no parent, pos and rot act as world values.
                _transform.parent = null;
                _transform.localPosition = pos;
                _transform.localRotation = rot;
                _broken = true;
            }
            else
            {
                if (_mirrorCollider != null)
                {
                    _mirrorCollider.isTrigger = _isTrigger;
                }

                _transform.parent = _parent;
                _transform.localPosition = _initialPosition;
                _transform.localRotation = _initialRotation;
                _broken = false;
            }
        }

        public void FlashbackFinish()
        {
            _rigidbody.isKinematic = false;
            // Gravity is restored only if the last applied frame was broken; an attached mirror
            // keeps riding on its parent.
            _rigidbody.useGravity = _broken;
        }

        void OnCollisionEnter(Collision collision)
        {
            // Contacts tagged IgnoreCrash or CarPart are skipped, so the car's own parts never
            // break the mirror.
            if (_broken || collision.gameObject.tag == "IgnoreCrash" || collision.gameObject.tag == "CarPart") return;

            _broken = true;
            _rigidbody.useGravity = true;
            _transform.parent = null;

            _gameManager.CarCrash(GameManager.PenaltyType.Mirror);
        }

        void OnTriggerEnter(Collider other)
        {
            if (_broken || other.gameObject.tag == "IgnoreCrash" || other.gameObject.tag == "CarPart") return;

            _broken = true;

            // A trigger collider is made solid so the detached mirror can land on surfaces.
            if (_isTrigger)
            {
                _mirrorCollider.isTrigger = false;
            }

            _rigidbody.useGravity = true;
            _transform.parent = null;
            _gameManager.CarCrash(GameManager.PenaltyType.Mirror);
        }
    }
}
