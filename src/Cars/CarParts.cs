/*
 * Holds the editor-assigned renderers, materials, wheels, mirrors, lights and sounds of one car
 * model, and swaps them between high- and low-quality material sets. The static Current points at
 * the most recently enabled instance. The wheel and material helper classes read Current to decide
 * whether to skip customization, so a CarParts must be enabled before they are called. OnEnable
 * puts the atlas and shadow textures onto the materials, and OnDestroy removes them along with
 * every reflection cubemap.
 */
namespace Cars
{
    using UnityEngine;
    using Assets.SCRIPTS.Utils;

    using Base;
    using Management;

    public class CarParts : BaseBehaviour
    {
        /// <summary>
        /// Set on every enable. When two cars are enabled, the later one wins.
        /// </summary>
        public static CarParts Current;

        /// <summary>
        /// When set, the atlas texture is assigned to the three atlas materials on enable and
        /// removed on destroy.
        /// </summary>
        public bool IsNewCar;
        /// <summary>
        /// Makes every CarPartsWheels and CarPartsWheel customization method return without doing
        /// anything.
        /// </summary>
        public bool HasOwnWheels;
        /// <summary>
        /// Makes CarPartsMaterials.SetBodyColor return without doing anything.
        /// </summary>
        public bool HasOwnBodyAtlas;

        public CarPartsMaterials Materials;
        public CarPartsWheels Wheels;
        public CarPartsMirrors Mirrors;
        public CarPartsLights Lights;
        public CarPartsSounds Sounds;

        public GameObject ShadowProjector;
        public Renderer Plates;
        /// <summary>
        /// Searched for a direct child named "Interior", which is shown only at high quality.
        /// </summary>
        public Transform RotatableBody;
        public Transform PivotPoint;
        public Transform[] CarPositioners;

        /// <summary>
        /// Tracks the quality for the Q-key toggle. It starts true regardless of what was applied
        /// before, so the first press switches to low.
        /// </summary>
        bool _hq = true;


        public void SetCubemap(Cubemap cube)
        {
            // Each slot is null-checked because a model may leave some materials unassigned.
            // "_Cube" is the shader property that receives the reflection cubemap.
            if (Materials.HighQuality.Atlas != null)
            {
                Materials.HighQuality.Atlas.SetTexture("_Cube", cube);
            }
            if (Materials.HighQuality.Body != null)
            {
                Materials.HighQuality.Body.SetTexture("_Cube", cube);
            }
            if (Materials.HighQuality.Body2 != null)
            {
                Materials.HighQuality.Body2.SetTexture("_Cube", cube);
            }
            if (Materials.HighQuality.Windows != null)
            {
                Materials.HighQuality.Windows.SetTexture("_Cube", cube);
            }
            if (Materials.HighQuality.Chrome != null)
            {
                Materials.HighQuality.Chrome.SetTexture("_Cube", cube);
            }

            Wheels.SetCubemap(cube);
        }

        public void SetQuality(bool hq)
        {
            Lights.ReverseLightsOff.renderer.material = hq ? Materials.HighQuality.Atlas : Materials.LowQuality.Atlas;
            Lights.StopLightsOff.renderer.material    = hq ? Materials.HighQuality.Atlas : Materials.LowQuality.Atlas;

            // The children of StopLightsOn are active only at high quality.
            foreach (Transform c in Lights.StopLightsOn.transform)
            {
                c.gameObject.SetActive(hq);
            }

            // Three material layouts are possible for the mirrors. Atlas-only uses a single
            // material. SwitchMirrorMats puts the secondary material before the body. Otherwise
            // the body comes first. Array order follows the renderer's sub-meshes, so the wrong
            // layout puts materials on the wrong parts.
            if (Materials.MirrorMatAtlasOnly)
            {
                Mirrors.LeftMirror.renderer.materials  = hq ? new[] { Materials.HighQuality.Atlas } : new[] { Materials.LowQuality.Atlas };
                Mirrors.RightMirror.renderer.materials = hq ? new[] { Materials.HighQuality.Atlas } : new[] { Materials.LowQuality.Atlas };
            }
            else if (Materials.SwitchMirrorMats)
            {
                // The secondary material is the high-quality Body2 when BodyBody2Mats is set, else
                // the high-quality Atlas. The same choice is made in both quality modes.
                Material m2 = (Materials.BodyBody2Mats ? Materials.HighQuality.Body2 : Materials.HighQuality.Atlas);

                Mirrors.LeftMirror.renderer.materials  = hq ? new[] { m2, Materials.HighQuality.Body } : new[] { m2, Materials.LowQuality.Body };
                Mirrors.RightMirror.renderer.materials = hq ? new[] { m2, Materials.HighQuality.Body } : new[] { m2, Materials.LowQuality.Body };
            }
            else
            {
                Material m2 = (Materials.BodyBody2Mats ? Materials.HighQuality.Body2 : Materials.HighQuality.Atlas);

                Mirrors.LeftMirror.renderer.materials  = hq ? new[] { Materials.HighQuality.Body, m2 } : new[] { Materials.LowQuality.Body, m2 };
                Mirrors.RightMirror.renderer.materials = hq ? new[] { Materials.HighQuality.Body, m2 } : new[] { Materials.LowQuality.Body, m2 };
            }

            // Each renderer list gets the slot with the same name from the selected quality set.
            foreach (MeshRenderer r in Materials.AtlasMats)
            {
                r.material = hq ? Materials.HighQuality.Atlas : Materials.LowQuality.Atlas;
            }
            foreach (MeshRenderer r in Materials.BodyMats)
            {
                r.material = hq ? Materials.HighQuality.Body : Materials.LowQuality.Body;
            }
            foreach (MeshRenderer r in Materials.Body2Mats)
            {
                r.material = hq ? Materials.HighQuality.Body2 : Materials.LowQuality.Body2;
            }
            foreach (MeshRenderer r in Materials.WindowsMats)
            {
                r.material = hq ? Materials.HighQuality.Windows : Materials.LowQuality.Windows;
            }
            foreach (MeshRenderer r in Materials.Windows2Mats)
            {
                r.material = hq ? Materials.HighQuality.Windows2 : Materials.LowQuality.Windows2;
            }
            foreach (MeshRenderer r in Materials.ChromeMats)
            {
                r.material = hq ? Materials.HighQuality.Chrome : Materials.LowQuality.Chrome;
            }

            // FindChild returns null when the model has no interior, so the check is required.
            Transform interior = RotatableBody.FindChild("Interior");
            if (interior != null)
            {
                interior.gameObject.SetActive(hq);
            }
        }

        public void SetLicensePlate(Texture2D plates)
        {
            Plates.material.mainTexture = plates;
        }

        void OnEnable()
        {
            Current = this;
            // Assigned on every enable, whether or not the car is new.
            Materials.ShadowMaterial.mainTexture = Materials.ShadowTexture;

            if (!IsNewCar) return;

            Materials.HighQuality.Atlas.mainTexture = Materials.AtlasTexture;
            Materials.LowQuality.Atlas.mainTexture  = Materials.AtlasTexture;
            Materials.AtlasLitMaterial.mainTexture  = Materials.AtlasTexture;
        }

        void OnDestroy()
        {
            // Clearing only when still current means destroying an older car cannot unset a newer
            // one.
            if (Current == this) Current = null;
            Materials.ShadowMaterial.mainTexture = null;

            if (IsNewCar)
            {
                Materials.HighQuality.Atlas.mainTexture = null;
                Materials.LowQuality.Atlas.mainTexture  = null;
                Materials.AtlasLitMaterial.mainTexture  = null;
            }

            if (Materials.HighQuality.Atlas != null)
            {
                Materials.HighQuality.Atlas.SetTexture("_Cube", null);
            }
            if (Materials.HighQuality.Body != null)
            {
                Materials.HighQuality.Body.SetTexture("_Cube", null);
            }
            if (Materials.HighQuality.Body2 != null)
            {
                Materials.HighQuality.Body2.SetTexture("_Cube", null);
            }
            if (Materials.HighQuality.Windows != null)
            {
                Materials.HighQuality.Windows.SetTexture("_Cube", null);
            }
            if (Materials.HighQuality.Windows2 != null)
            {
                Materials.HighQuality.Windows2.SetTexture("_Cube", null);
            }
            if (Materials.HighQuality.Chrome != null)
            {
                Materials.HighQuality.Chrome.SetTexture("_Cube", null);
            }
        }

        void Update()
        {
            // Polled every frame; each press of Q flips between the two quality sets.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                _hq = !_hq;
                SetQuality(_hq);
            }
        }
    }

    [System.Serializable]
    public class CarPartsMaterials
    {
        public int DefaultBodyColorNr;
        public bool SwitchMirrorMats;
        public bool MirrorMatAtlasOnly;
        public bool BodyBody2Mats;

        public MeshRenderer[] BodyMats;
        public MeshRenderer[] Body2Mats;
        public MeshRenderer[] AtlasMats;
        public MeshRenderer[] WindowsMats;
        public MeshRenderer[] Windows2Mats;
        public MeshRenderer[] ChromeMats;

        public Texture AtlasTexture;
        public Texture ShadowTexture;

        public Material AtlasLitMaterial;
        public Material ShadowMaterial;

        public CarPartsMaterialsQuality HighQuality;
        public CarPartsMaterialsQuality LowQuality;


        /// <summary>
        /// Both body materials get the colour, then the low-quality copy is darkened. The HSV value
        /// is multiplied by 0.58 and alpha forced to 1, so value 1.0 becomes 0.58. The method reads
        /// CarParts.Current, so an enabled car is required.
        /// </summary>
        public void SetBodyColor(Color color)
        {
            if (CarParts.Current.HasOwnBodyAtlas) return;

            HighQuality.Body.color = color;
            LowQuality.Body.color  = color;

            ColorHSV hsv = new ColorHSV(LowQuality.Body.color);
            hsv.v *= 0.58f;
            Color lowQualityColor = hsv.ToColor();
            lowQualityColor.a = 1f;
            LowQuality.Body.color = lowQualityColor;
        }
    }

    [System.Serializable]
    public class CarPartsMaterialsQuality
    {
        public Material Atlas;
        public Material Body;
        public Material Body2;
        public Material Windows;
        public Material Windows2;
        public Material Chrome;
    }

    [System.Serializable]
    public class CarPartsWheels
    {
        public GameObject Parent;
        public int DefaultSet;

        public CarPartsWheel FL;
        public CarPartsWheel FR;
        public CarPartsWheel RL;
        public CarPartsWheel RR;

        /// <summary>
        /// This overload swaps meshes and material, then applies the cubemap. Each level rechecks
        /// HasOwnWheels, so no part of it runs for cars with their own wheels.
        /// </summary>
        public void SetWheelSet(ConfigCustomizationWheel wheel, Material material, Cubemap cube)
        {
            if (CarParts.Current.HasOwnWheels) return;

            SetWheelSet(wheel, material);
            SetCubemap(cube);
        }

        public void SetWheelSet(ConfigCustomizationWheel wheel, Material material)
        {
            if (CarParts.Current.HasOwnWheels) return;

            FL.SetWheelSet(wheel, material);
            FR.SetWheelSet(wheel, material);
            RL.SetWheelSet(wheel, material);
            RR.SetWheelSet(wheel, material);
        }

        public void SetCubemap(Cubemap cube)
        {
            if (CarParts.Current.HasOwnWheels) return;

            // Reading renderer.material gives each rim renderer its own material instance, so the
            // cubemap is set per wheel, not on the shared asset.
            FL.Rim.renderer.material.SetTexture("_Cube", cube);
            FR.Rim.renderer.material.SetTexture("_Cube", cube);
            RL.Rim.renderer.material.SetTexture("_Cube", cube);
            RR.Rim.renderer.material.SetTexture("_Cube", cube);
        }
    }

    [System.Serializable]
    public class CarPartsWheel
    {
        public Transform Wheel;
        public Transform Rotation;

        public MeshFilter Tire;
        public MeshFilter Rim;
        public MeshFilter Brakes;


        public void SetWheelSet(ConfigCustomizationWheel wheel, Material material)
        {
            if (CarParts.Current.HasOwnWheels) return;

            // The rim takes the given material, and all three meshes are replaced from the wheel
            // configuration.
            Rim.gameObject.GetComponent<MeshRenderer>().material = material;

            Rim.mesh    = wheel.Rim;
            Tire.mesh   = wheel.Tire;
            Brakes.mesh = wheel.Brakes;
        }

        /// <summary>
        /// Changes only the x component of the wheel's local position; y and z are kept.
        /// </summary>
        public void UpdatePosX(float pos)
        {
            if (CarParts.Current.HasOwnWheels) return;

            Vector3 v = Wheel.localPosition;
            v.x = pos;

            Wheel.localPosition = v;
        }

        /// <summary>
        /// Sets only the x scale of the brakes, rim and tire, and sets the same value on all three.
        /// The other axes are kept.
        /// </summary>
        public void UpdateScaleX(float scale)
        {
            if (CarParts.Current.HasOwnWheels) return;

            Vector3 v = Brakes.transform.localScale;
            v.x = scale;

            Brakes.transform.localScale = v;

            v         = Rim.transform.localScale;
            v.x       = scale;
            Rim.transform.localScale = v;

            v          = Tire.transform.localScale;
            v.x        = scale;
            Tire.transform.localScale = v;
        }
    }

    [System.Serializable]
    public class CarPartsMirrors
    {
        public GameObject Parent;

        public GameObject LeftMirror;
        public GameObject RightMirror;
    }

    [System.Serializable]
    public class CarPartsLights
    {
        public GameObject StopLightsOn;
        public GameObject StopLightsOff;

        public GameObject ReverseLightsOn;
        public GameObject ReverseLightsOff;
    }

    [System.Serializable]
    public class CarPartsSounds
    {
        public AudioSource Engine;
        public AudioSource EngineStart;
        public AudioSource ShiftGearForward;
        public AudioSource ShiftGearBackward;
        public AudioSource ShiftGearGrind;
        public AudioSource Handbrake;

        public Animation EngineStartAnimation;


        /// <summary>
        /// Every one of the six sources must be assigned, or this throws. EngineStartAnimation is
        /// left untouched.
        /// </summary>
        public void Mute(bool mute)
        {
            Engine.mute           = mute;
            EngineStart.mute      = mute;
            ShiftGearForward.mute = mute;
            ShiftGearBackward.mute = mute;
            ShiftGearGrind.mute = mute;
            Handbrake.mute = mute;
        }
    }
}
