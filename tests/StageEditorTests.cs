/*
 * Runs the stage editor on a copy of the Simple Parking stage file and checks what its commands
 * write back. The constructor copies the file from the resources root into a new folder at the
 * path the editor saves to, makes that folder the current directory, and only then starts the
 * game; Dispose restores the former directory. Stage reads the file back as the serialized stage,
 * and Levels returns the raw XML of chosen level numbers, so untouched levels can be compared text
 * for text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Stages;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job 21: the stage editor in a designer's Simple Parking scene (start option --editor), run from
    /// a working folder holding a copy of the stage file where the editor's path leads.
    /// </summary>
    public class StageEditorTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can restore the process's current directory, which every test changes.
        /// </summary>
        private readonly string _folder = Directory.GetCurrentDirectory();
        private readonly string _file;

        public StageEditorTests()
        {
            var work = Play.NewFolder();
            _file = Path.Combine(work, @"Assets\Resources\Stages", "SimpleParking.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.Copy(Path.Combine(UnityEngine.Resources.Root, "Stages", "SimpleParking.xml"), _file);
            // Done before Play.Start so the editor's save path leads into the copied file.
            Directory.SetCurrentDirectory(work);
            Host.Program.Editor = "SimpleParking";
            Play.Start();
        }

        public void Dispose() => Directory.SetCurrentDirectory(_folder);

        private static string Run(string command) => Play.Run(command);
        private StageSerializable Stage => Utils.Serializer.Load<StageSerializable>(_file, Utils.Serializer.EncryptionType.None);
        /// <summary>
        /// Levels whose number attribute is not in the list are left out; numbers not in the file
        /// simply give fewer strings.
        /// </summary>
        private string[] Levels(params int[] numbers) => XDocument.Load(_file).Root.Element("levels").Elements("level")
            .Where(l => numbers.Contains((int)l.Attribute("number"))).Select(l => l.ToString()).ToArray();

        [Fact]
        public void SavingTheSceneReplacesOnlyItsLevelAndANewNumberAddsALevel()
        {
            var original = File.ReadAllText(_file);
            var others = Levels(1, 3, 4);
            // With no parking place placed, the save fails with the editor's message and leaves
            // the file exactly as it was.
            Assert.EndsWith("Nie odnaleziono miejsca parkingowego!", Run("send StageEditor SaveScene"));
            Assert.Equal(original, File.ReadAllText(_file));

            // place takes x, y, z and an optional heading in degrees; these placements are read
            // back from the saved level below.
            Run("place Stage/(prefabs)/ParkingPlace -8 0 30 90");
            Run("set ParkingPlace PostFrontLeft True");
            Run("place Stage/(prefabs)/Wall 4 0 10");
            Run("move Stage/PlayerCar 2 0 3 45");
            Run("set StageEditor GateLeft False");
            Run("set StageEditor LevelNumber 2");
            Assert.EndsWith("Pomyślnie zapisano poziom", Run("send StageEditor SaveScene"));

            // Levels 1, 3 and 4 keep their exact XML; only level 2 is written.
            Assert.Equal(others, Levels(1, 3, 4));
            var level = Stage.Levels[1];
            Assert.Equal(new[] { 1, 2, 3, 4 }, Stage.Levels.Select(l => (int)l.Number));
            // Headings are compared after Degrees rounds them: the car at (2, 3) facing 45.
            Assert.Equal(new[] { 2f, 3f, 45f }, new[] { level.Car.PosX, level.Car.PosZ, Degrees(level.Car.RotY) });
            Assert.Equal(new[] { -8f, 30f, 90f }, new[] { level.Finish.PosX, level.Finish.PosZ, Degrees(level.Finish.RotY) });
            Assert.Equal(new[] { true, false }, new[] { level.Finish.PostFrontLeft, level.Finish.PostRearRight });
            Assert.Equal("Wall 4 10", string.Join(";", level.StagePrefabs.Select(p => p.ID + " " + p.PosX + " " + p.PosZ)));
            // Level 2 is expected to carry the times 20, 30 and 45.
            Assert.Equal(new short[] { 20, 30, 45 }, new[] { level.Times[0].First, level.Times[0].Second, level.Times[0].Third });
            // Switching GateLeft off is saved under the object's ID, EntranceGateLeft.
            Assert.Equal("EntranceGateLeft", level.DisabledStageObjects);

            // A number not yet in the file is added as a new level, and the FreeRide places stay
            // at 3.
            Run("set StageEditor LevelNumber 5");
            Run("send StageEditor SaveScene");
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Stage.Levels.Select(l => (int)l.Number));
            Assert.Equal(3, Stage.FreeRide.Places.Count);
        }

        [Fact]
        public void SaveFreeRideReplacesThePlacesWithEveryParkingPlaceAndKeepsTheLevels()
        {
            var levels = Levels(1, 2, 3, 4);
            Run("place Stage/(prefabs)/ParkingPlace 5 0 20 90");
            Run("place Stage/(prefabs)/ParkingPlace -5 0 25");
            Assert.EndsWith("Pomyślnie zapisano miejsca trybu FreeRide", Run("send StageEditor SaveFreeRide"));

            // The two new places replace the old ones in placement order; the second had no
            // heading, so 0.
            Assert.Equal("5 20 90;-5 25 0", string.Join(";", Stage.FreeRide.Places.Select(p => p.PosX + " " + p.PosZ + " " + Degrees(p.RotY))));
            Assert.Equal(levels, Levels(1, 2, 3, 4));
        }

        [Fact]
        public void ApplyPropertiesSwitchesTheStageObjectsAndTheDisabledOnesAreNamedInOrder()
        {
            // The property names differ from the object IDs: GateLeft, RoadLines and LampsNear
            // switch EntranceGateLeft, RoadLines and StreetLightsNear.
            foreach (var prop in new[] { "GateLeft", "RoadLines", "LampsNear" })
                Run("set StageEditor " + prop + " False");
            Run("send StageEditor ApplyProperties");

            var disabled = Run("send StageEditor GetDisabledSceneObjects");
            // The editor lists the disabled objects in its own order, not alphabetically, which is
            // why the next check sorts the IDs.
            Assert.EndsWith(": RoadLines,StreetLightsNear,EntranceGateLeft", disabled);
            var stage = UnityEngine.Object.FindObjectOfType<StageManager>();
            Assert.Equal(new[] { "EntranceGateLeft", "RoadLines", "StreetLightsNear" },
                stage.StageObjects.Where(o => !o.Object.gameObject.activeSelf).Select(o => o.ID).OrderBy(n => n));

            // Switching one property back on and applying again reactivates that object.
            Run("set StageEditor RoadLines True");
            Run("send StageEditor ApplyProperties");
            Assert.True(Host.Program.Find("Stage/RoadLines").activeSelf);
        }

        /// <summary>A heading as whole degrees (the engine's rotations come back with rounding).</summary>
        private static float Degrees(float degrees) => (float)Math.Round(degrees);
    }
}
