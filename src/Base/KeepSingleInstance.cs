/*
 * On Awake, a second copy destroys its own object, while the first is kept alive across scene
 * loads.
 */
using UnityEngine;

namespace Base
{
    public class KeepSingleInstance : MonoBehaviour
    {
        private void Awake()
        {
            if (FindObjectsOfType(typeof (KeepSingleInstance)).Length > 1)
            {
                Destroy(gameObject);
            }

            else
            {
                DontDestroyOnLoad(this);
            }
        }
    }
}
