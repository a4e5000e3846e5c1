namespace Cars
{
    using UnityEngine;
    using Base;

    /// <summary>
    /// Exists only while editing; any instance destroys itself as soon as it wakes in play.
    /// </summary>
    [ExecuteInEditMode]
    public class CarPositioner : BaseBehaviour
    {
        void Awake()
        {
            if (Application.isPlaying)
                Destroy(this);
        }
    }
}
