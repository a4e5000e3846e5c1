namespace Cars
{
    using UnityEngine;
    using Base;

    /// <summary>
    /// Exists only while editing; any instance destroys itself as soon as it wakes.
    /// </summary>
    [ExecuteInEditMode]
    public class CarPositioner : BaseBehaviour
    {
        void Awake()
        {
            Destroy(this);
        }
    }
}
