/*
 * Saves a parking level from the open scene into the stage's XML file under Assets/Resources.
 * SaveScene loads that file or starts a new stage, then writes into the level matching
 * LevelNumber: the player car's start pose, the finish parking place with its posts and camera,
 * the rule flags, per-car times, disabled objects, tagged prefab instances, and static cars with
 * their triggers. SaveFreeRide rewrites only the free-ride parking places in the same file. Both
 * report the outcome as a returned message string, and subclasses decide which scene objects count
 * as disabled and how properties are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Management;
using Stages;
using UnityEngine;

namespace Base
{
    /// <summary>
    /// Per-car time entry edited in the inspector; ConvertTimes narrows each field to short when
    /// saving.
    /// </summary>
    [Serializable]
    public class TimeCar
    {
        public byte Car;
        public int First;
        public int Second;
        public int Third;
    }

    public abstract class StageEditor : MonoBehaviour
    {
        public StageManager StageManager;
        public List<TimeCar> Times = new List<TimeCar>();

        /// <summary>
        /// Key for finding the level to overwrite in the loaded file; a number not yet present
        /// creates a new level.
        /// </summary>
        public byte LevelNumber;

        [Multiline]
        public string LevelDescription = string.Empty;

        public bool MustParkInProperDirection;

        public bool CanBrake = true;

        public bool CanShiftGears = true;

        /// <summary>
        /// Passed into SerialCar together with the car's start position and angles.
        /// </summary>
        public SerialCar.CarDirectionType InitialCarDirection = SerialCar.CarDirectionType.Forward;

        /// <summary>
        /// Its return value is stored as the level's DisabledStageObjects string as is.
        /// </summary>
        public abstract string GetDisabledSceneObjects();

        /// <summary>
        /// Each early return leaves the file untouched, because the only write happens at the end.
        /// </summary>
        public string SaveScene()
        {
            if (StageManager == null)
            {
                return "Nie ustawiono referencji dla SceneManager!";
            }

            // A relative path, so it resolves against the process working directory, which is the
            // project folder when running in the Unity editor.
            string filename = "Assets\\Resources\\" + StageManager.XmlFile + ".xml";

            #region Find objects and calculate position & angle

            // FindGameObjectWithTag returns a single object, so if the scene has several parking
            // places only one becomes the finish.
            GameObject parkingPlace = GameObject.FindGameObjectWithTag("ParkingPlace");

            if (parkingPlace == null)
            {
                return "Nie odnaleziono miejsca parkingowego!";
            }

            GameObject car = GameObject.FindGameObjectWithTag("Player");

            if (car == null)
            {
                return "Nie odnaleziono auta!";
            }

            #endregion Find objects and calculate position

            StageSerializable xml;
            // Loading the existing file keeps every other level; only the entry matching
            // LevelNumber is rewritten below.
            if (System.IO.File.Exists(filename))
            {
                xml = Utils.Serializer.Load<StageSerializable>(filename, Utils.Serializer.EncryptionType.None);
            }

            else
            {
                xml = new StageSerializable() {StageName = "Parking nr 2", Levels = new List<SerialLevel>()};
            }

            #region Setup car & parking position & angles & numbers

            Vector3 carPosition =
                new Vector3(car.transform.localPosition.x, car.transform.localPosition.y, car.transform.localPosition.z);
            Vector3 carAngles =
                new Vector3(car.transform.localEulerAngles.x, car.transform.localEulerAngles.y,
                    car.transform.localEulerAngles.z);

            Vector3 parkingPosition = new Vector3(parkingPlace.transform.localPosition.x,
                parkingPlace.transform.localPosition.y, parkingPlace.transform.localPosition.z);
            Vector3 parkingAngles = new Vector3(parkingPlace.transform.localEulerAngles.x,
                parkingPlace.transform.localEulerAngles.y, parkingPlace.transform.localEulerAngles.z);

            ParkingPlace parkingPlaceNumber = parkingPlace.GetComponent<ParkingPlace>();

            #endregion Setup vectors

            #region Save level

            bool newLevel = false;
            // A matched level is edited in place and keeps its list position; only a new level is
            // appended, at the end.
            SerialLevel level = xml.Levels.FirstOrDefault(lv => lv.Number == LevelNumber);

            if (level == null)
            {
                newLevel = true;
                level = new SerialLevel();
            }

            level.Number = LevelNumber;
            level.Description = LevelDescription;

            level.Car = new SerialCar(carPosition, carAngles, InitialCarDirection);

            // The finish takes the parking place's ID and its four corner posts from the
            // ParkingPlace component on the tagged object.
            level.Finish = new SerialFinish(parkingPosition, parkingAngles, parkingPlaceNumber.ID,
                MustParkInProperDirection, parkingPlaceNumber.PostFrontLeft, parkingPlaceNumber.PostFrontRight,
                parkingPlaceNumber.PostRearLeft, parkingPlaceNumber.PostRearRight);

            level.Finish.ParkingCamera = new SerialObject(parkingPlaceNumber.ParkingPlaceCamera.transform.localPosition,
                parkingPlaceNumber.ParkingPlaceCamera.transform.localEulerAngles);

            level.WinningConditions = new SerialWinningConditions(CanBrake, CanShiftGears);

            #region Times

            level.Times = ConvertTimes();

            #endregion Times

            #region Disabled objects

            level.DisabledStageObjects = GetDisabledSceneObjects();

            #endregion

            #region Prefabs

            // Cleared rather than merged, so objects deleted from the scene also disappear from
            // the saved level.
            level.StagePrefabs.Clear();

            // Prefabs whose template is tagged ParkingPlace are skipped because the parking place
            // is already saved as the finish; ordering by ID groups the saved list by prefab ID,
            // ascending.
            foreach (PrefabObjects objects in
                StageManager.PrefabObjects.Where(p => p.Object.gameObject.tag != "ParkingPlace")
                    .OrderBy(p => p.ID))
            {
                // Scene instances are found by using the prefab ID as a tag, so an instance
                // without that tag is not saved.
                foreach (GameObject prefabObject in GameObject.FindGameObjectsWithTag(objects.ID))
                {
                    Vector3 position = new Vector3(prefabObject.transform.localPosition.x, prefabObject.transform.localPosition.y,
                        prefabObject.transform.localPosition.z);
                    Vector3 angles = new Vector3(prefabObject.transform.localEulerAngles.x, prefabObject.transform.localEulerAngles.y,
                        prefabObject.transform.localEulerAngles.z);

                    level.StagePrefabs.Add(new SerialPrefabObject(position, angles, objects.ID));
                }
            }

            #endregion Prefabs

            #region StaticCars

            // Collected once before the loop so each static car can look up the trigger aimed at
            // it.
            List<StageTrigger> triggers =
                GameObject.FindGameObjectsWithTag("ActionTrigger")
                    .Select(go => go.GetComponent<StageTrigger>())
                    .ToList();

            level.StaticCars.Clear();

            foreach (var go in GameObject.FindGameObjectsWithTag("StaticCar"))
            {
                var carName = go.name;
                // A static car is identified by its GameObject name, which must equal the ID of
                // one StaticCarsObjects entry.
                if (StageManager.StaticCarsObjects.Any(c => c.ID == carName))
                {
                    Vector3 staticCarPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y,
                        go.transform.localPosition.z);
                    Vector3 staticCarAngles = new Vector3(go.transform.localEulerAngles.x,
                        go.transform.localEulerAngles.y,
                        go.transform.localEulerAngles.z);

                    var staticCar = new SerialStaticCar(staticCarPosition, staticCarAngles, carName);

                    // Only the first trigger whose Target is this car is stored, with its Actions
                    // attached to the saved trigger.
                    if (triggers.Any(t => t.Target == go))
                    {
                        StageTrigger trigger = triggers.First(t => t.Target == go);
                        staticCar.Trigger = new SerialTrigger(trigger.Loop, trigger.transform.localPosition,
                            trigger.transform.localEulerAngles, trigger.transform.localScale) { Actions = trigger.Actions };
                    }

                    level.StaticCars.Add(staticCar);
                }

                else
                {
                    // Returns before saving, so a single unknown name aborts the whole save even
                    // after earlier cars were processed.
                    return "Auto statyczne o nazwie '" + carName + "' nie istnieje w zbiorze aut statycznych danej sceny!";
                }
            }

            #endregion

            // Add or replace level
            if (newLevel)
            {
                xml.Levels.Add(level);
            }

            #endregion Save

            Utils.Serializer.Save(xml, filename, Utils.Serializer.EncryptionType.None);
            // The count sent to AppConfig is the number of level entries, not the highest number:
            // levels 1, 2 and 5 give 3.
            UpdateStageLevels(xml.Levels.Count);

            return "Pomyślnie zapisano poziom";
        }

        public abstract string ApplyProperties();

        /// <summary>
        /// Toggles every entry whose ID equals name, so duplicate IDs switch together; no match
        /// does nothing.
        /// </summary>
        protected virtual void SetStageObjectActive(string name, bool active)
        {
            foreach (StageObjects stageObject in StageManager.StageObjects.Where(s => s.ID == name))
            {
                stageObject.Object.gameObject.SetActive(active);
            }
        }

        protected void UpdateStageLevels(int lvlCount)
        {
            // Does nothing when no AppConfig is in the scene or it has no stage of this
            // StageManager's type.
            AppConfig config = FindObjectOfType(typeof (AppConfig)) as AppConfig;

            if (config == null)
            {
                return;
            }

            ConfigStage configStage = config.Stages.FirstOrDefault(s => s.Type == StageManager.StageType);

            if (configStage == null)
            {
                return;
            }

            configStage.Levels = lvlCount;
        }

        protected List<SerialTime> ConvertTimes()
        {
            List<SerialTime> res = new List<SerialTime>();

            foreach (var time in Times)
            {
                // The casts are unchecked by default, so a time above 32767 wraps: 40000 becomes
                // -25536.
                res.Add(new SerialTime((short) time.Car, (short) time.First, (short) time.Second, (short) time.Third));
            }

            return res;
        }

        /// <summary>
        /// Unlike SaveScene, this stores world position and rotation, and replaces all places with
        /// the ParkingPlace-tagged objects currently in the scene.
        /// </summary>
        public string SaveFreeRide()
        {
            if (StageManager == null)
            {
                return "Nie ustawiono referencji dla SceneManager!";
            }

            string filename = "Assets\\Resources\\" + StageManager.XmlFile + ".xml";

            StageSerializable xml;
            if (System.IO.File.Exists(filename))
            {
                xml = Utils.Serializer.Load<StageSerializable>(filename, Utils.Serializer.EncryptionType.None);
            }

            else
            {
                xml = new StageSerializable()
                {
                    StageName = "Parking nr 1",
                    Levels = new List<SerialLevel>(),
                    FreeRide = new SerialFreeRide() {Places = new List<SerialObject>()}
                };
            }

            #region Save free ride

            // A fresh list, so places removed from the scene are not kept from the previous file.
            xml.FreeRide.Places = new List<SerialObject>();

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("ParkingPlace"))
            {
                xml.FreeRide.Places.Add(new SerialObject(go.transform.position, go.transform.eulerAngles));
            }

            #endregion Save free ride

            Utils.Serializer.Save(xml, filename, Utils.Serializer.EncryptionType.None);

            return "Pomyślnie zapisano miejsca trybu FreeRide";
        }
    }
}
