/*
 * Data a car prefab carries: model type, dimensions, per-wheel placement, axis orientation and
 * tuning values. CarCalibration joins the fixed Static values with four upgrade tiers. Each stat
 * group is taken from the tier matching the player car's level in that category, which produces a
 * CarCalibrationCalculated. Most types here are Serializable so their fields can be set in the
 * inspector. CarCalibrationCalculated is built only at runtime.
 */
namespace Cars
{
    using UnityEngine;
    using Base;
    using Management;

    public class CarPrefab : BaseBehaviour
    {
        /// <summary>
        /// The serialized value is the enum. CarType shows it as a byte and hides it from the
        /// inspector. A byte with no matching enum member is stored without any check.
        /// </summary>
        public AppRunner.CarType Type;
        [HideInInspector]
        public byte CarType
        {
            get { return (byte)Type; }
            set { Type = (AppRunner.CarType)value; }
        }
        public int Multiplier;

        public CarDataSheet DataSheet;
        public CarCalibration Calibration;
        public CarOrientation Orientation;
    }

    [System.Serializable]
    public class CarDataSheet
    {
        public float Mass;
        public float OverallLength;
        public float OverallWidth;
        public float OverallHeight;
        public float Wheelbase;
        public float TrackFront;
        public float TrackRear;
    }

    [System.Serializable]
    public class CarCalibration
    {
        public CarCalibrationWheels  Wheels;
        public CarCalibrationStatic  Static;
        public CarCalibrationUpgrade UpgradeLevel0;
        public CarCalibrationUpgrade UpgradeLevel1;
        public CarCalibrationUpgrade UpgradeLevel2;
        public CarCalibrationUpgrade UpgradeLevel3;


        /// <summary>
        /// Each category picks its tier on its own. With UpgradeSpeed 2 and UpgradeTurning 0,
        /// MaxSpeed comes from level 2 and all four turning values come from level 0.
        /// </summary>
        public CarCalibrationCalculated GetCarCalibration(Profiles.ProfilePlayerCar car)
        {
            // Array position is the upgrade level. Any level outside 0 to 3 throws
            // IndexOutOfRangeException.
            CarCalibrationUpgrade[] upgs = { UpgradeLevel0, UpgradeLevel1, UpgradeLevel2, UpgradeLevel3 };

            // Static values are copied unchanged; each upgrade-driven field reads the tier for its
            // category.
            return new CarCalibrationCalculated
            {
                DragPower                = Static.DragPower,
                ReversedTurnCalibration  = Static.ReversedTurnCalibration,
                WheelRadius              = Static.WheelRadius,
                WheelRadiusRear          = Static.WheelRadiusRear,
                PivotPointPosition       = Static.PivotPointPosition,
                EngineSoundPitchMin      = Static.EngineSoundPitchMin,
                EngineSoundPitchMax      = Static.EngineSoundPitchMax,
                BodyRotationOnAccelerate = Static.BodyRotationOnAccelerate,
                BodyRotationOnBrake      = Static.BodyRotationOnBrake,
                AccelerationCurve        = Static.SteeringCurve,

                MaxSpeed                = upgs[car.UpgradeSpeed].MaxSpeed,
                MaxReverseSpeed         = upgs[car.UpgradeSpeed].MaxReverseSpeed,
                AccelerationPower       = upgs[car.UpgradeAcceleration].AccelerationPower,
                BrakingPower            = upgs[car.UpgradeBraking].BrakingPower,
                MaxTurningRadius        = upgs[car.UpgradeTurning].MaxTurningRadius,
                OuterWheelMaxAngle      = upgs[car.UpgradeTurning].OuterWheelMaxAngle,
                InnerWheelMaxAngle      = upgs[car.UpgradeTurning].InnerWheelMaxAngle,
                MaxAngleTurningCalibration = upgs[car.UpgradeTurning].MaxAngleTurningCalibration,
                GasPoints               = upgs[car.UpgradeFuel].GasPoints,
                DamagePoints            = upgs[car.UpgradeDamage].DamagePoints
            };
        }
    }

    /// <summary>
    /// Values that stay the same at every upgrade level.
    /// </summary>
    [System.Serializable]
    public class CarCalibrationStatic
    {
        public float DragPower;
        public float ReversedTurnCalibration;
        public float WheelRadius;
        public float WheelRadiusRear;
        public Vector3 PivotPointPosition;
        public float EngineSoundPitchMin;
        public float EngineSoundPitchMax;
        public float BodyRotationOnAccelerate;
        public float BodyRotationOnBrake;
        public AnimationCurve SteeringCurve;
    }

    /// <summary>
    /// One upgrade tier. Its fields are read by six different upgrade categories: speed,
    /// acceleration, braking, turning, fuel and damage.
    /// </summary>
    [System.Serializable]
    public class CarCalibrationUpgrade
    {
        public float MaxSpeed;
        public float MaxReverseSpeed;
        public float AccelerationPower;
        public float BrakingPower;
        public float MaxTurningRadius;
        public float OuterWheelMaxAngle;
        public float InnerWheelMaxAngle;
        public float MaxAngleTurningCalibration;

        public int GasPoints;
        public int DamagePoints;
    }

    /// <summary>
    /// Not serializable; GetCarCalibration creates a new one on each call.
    /// </summary>
    public class CarCalibrationCalculated
    {
        public float MaxSpeed;
        public float MaxReverseSpeed;
        public float AccelerationPower;
        public float BrakingPower;
        public float MaxTurningRadius;
        public float OuterWheelMaxAngle;
        public float InnerWheelMaxAngle;
        public float MaxAngleTurningCalibration;

        /// <summary>
        /// Taken from the fuel and damage upgrade tiers respectively.
        /// </summary>
        public int GasPoints;
        public int DamagePoints;

        public float DragPower;
        public float ReversedTurnCalibration;
        public float WheelRadius;
        public float WheelRadiusRear;
        public Vector3 PivotPointPosition;
        public float EngineSoundPitchMin;
        public float EngineSoundPitchMax;
        public float BodyRotationOnAccelerate;
        public float BodyRotationOnBrake;
        public AnimationCurve AccelerationCurve;
    }

    [System.Serializable]
    public class CarCalibrationWheels
    {
        public CarCalibrationWheel FL;
        public CarCalibrationWheel FR;
        public CarCalibrationWheel RL;
        public CarCalibrationWheel RR;
    }

    /// <summary>
    /// Placement and scale values for a single wheel, one per corner in CarCalibrationWheels.
    /// </summary>
    [System.Serializable]
    public class CarCalibrationWheel
    {
        public float PosX;
        public float ScaleX;
        public Vector3 BrakesPosition;
    }

    /// <summary>
    /// Four BaseBehaviour.Axis values naming the model's front, up, steering and wheel-rolling
    /// axes.
    /// </summary>
    [System.Serializable]
    public class CarOrientation
    {
        public BaseBehaviour.Axis Front;
        public BaseBehaviour.Axis Up;
        public BaseBehaviour.Axis WheelTurn;
        public BaseBehaviour.Axis WheelRotate;
    }
}
