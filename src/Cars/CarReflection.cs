/*
 * Renders a reflection cubemap from a hidden camera that follows the object one unit above it.
 * Initialize creates the camera and cubemap once and returns the cubemap for materials to use.
 * LateUpdate then refreshes either all six faces each frame or one face per frame in turn, and Run
 * forces a full refresh. OnDisable destroys both objects.
 */
namespace Cars
{
    using UnityEngine;

    public class CarReflection : MonoBehaviour
    {
        Camera  _cam;
        RenderTexture _rtex;
        Cubemap _cTex;
        Transform _transform;
        Transform _camTransform;
        bool _oneFacePerFrame = true;


        public Cubemap Initialize(LayerMask mask, int cubemapSize, bool oneFacePerFrame)
        {
            _transform = transform;
            _oneFacePerFrame = oneFacePerFrame;

            // Created only once. On later calls a new mask or size is ignored while the camera and
            // cubemap still exist.
            if (!_cam)
            {
                var go = new GameObject("CubemapCamera", typeof(Camera));
                go.hideFlags = HideFlags.HideAndDontSave;
                go.transform.position = transform.position;
                go.transform.rotation = Quaternion.identity;
                _cam = go.camera;
                _cam.cullingMask = (int)mask;
                _cam.farClipPlane = 100;
                // Kept disabled so it draws only through RenderToCubemap.
                _cam.enabled = false;
                _camTransform = _cam.transform;
            }

            if (!_cTex)
            {
                _cTex = new Cubemap(cubemapSize, TextureFormat.RGB24, true) { hideFlags = HideFlags.HideAndDontSave };
            }

            return _cTex;
        }

        public void Run()
        {
            // 63 is binary 111111, which selects all six faces.
            UpdateCubemap(63);
        }

        void LateUpdate()
        {
            if (_oneFacePerFrame)
            {
                // Cycles faces 0 to 5; frame 14 gives face 2 and mask 4, so the whole cubemap
                // refreshes every six frames.
                var faceToRender = Time.frameCount % 6;
                var faceMask = 1 << faceToRender;
                UpdateCubemap(faceMask);
            }
            else
            {
                UpdateCubemap(63);
            }
        }

        void UpdateCubemap(int faceMask)
        {
            _camTransform.position = _transform.position + new Vector3(0f, 1f, 0f);
            _cam.RenderToCubemap(_cTex, faceMask);
        }

        void OnDisable()
        {
            // After this, the destroyed objects compare as null, so a later Initialize creates
            // them again.
            DestroyImmediate(_cam.gameObject);
            DestroyImmediate(_cTex);
        }
    }
}
