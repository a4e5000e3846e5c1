/*
 * Spins its object about its own up axis at Speed degrees per second, scaled by frame time.
 */
using UnityEngine;

namespace Base
{
    public class Rotator : BaseBehaviour
    {
        public float Speed;

        private Transform _transform;

        private void Awake ()
        {
            _transform = transform;
        }

        private void Update()
        {
            _transform.Rotate(Vector3.up, Speed*Time.deltaTime);
        }
        
    }
}
