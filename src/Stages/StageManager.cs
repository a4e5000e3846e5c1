/*
 * Builds and tears down the playable content of a stage in Unity, for the parking modes
 * (TimeAttack, ValetParking, FreeRide) and for the LostInAction maze mode. InitializeStage must
 * run first: it loads the stage XML into a StageSerializable, fixes per-car time limits and
 * creates the TempHolder root. Each LoadLevel call destroys everything listed in _tmpObjects and
 * spawns the new level under that holder. For parking modes this means the finish place, prefabs
 * and parked cars. For the maze it means ground sizing, walls, path waypoints and bonus stars.
 * Static groups are merged by the CombineStatic coroutine after a delay, so objects spawned in the
 * same frame are settled first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Labirynth;
using Management;
using UnityEngine;
using UserInterface;
using Random = UnityEngine.Random;

namespace Stages
{
  public class StageManager : MonoBehaviour
  {
    public AppRunner.StageType StageType;
    public string XmlFile;
    public StageObjects[] StageObjects;
    public PrefabObjects[] PrefabObjects;
    public PrefabObjects[] StaticCarsObjects;
    public GameObject Nature;
    public Cubemap StageCubemap;

    private GameManager _gameManager;
    private AppRunner.GameModeType _gameMode;
    private Transform _tmpHolder;
    /// <summary>
    /// Every object spawned for the current level, including holder objects; the next LoadLevel or
    /// maze redraw destroys and clears them all.
    /// </summary>
    private List<GameObject> _tmpObjects;
    private StageSerializable _stage;
    private string _stageName = string.Empty;
    private int _levelNumber;

    private float _mazeWallWidth;
    private float _mazeStartX;
    private float _mazeStartY;
    /// <summary>
    /// Maze cell coordinates of bonus stars, kept between calls so RedrawMazeWithWiderWalls puts
    /// the stars back in the same cells.
    /// </summary>
    private List<Vector2> _addRewardsPositions = new List<Vector2>();
    /// <summary>
    /// Index into FreeRide.Places of the current parking target; -1 until the first free-ride level
    /// is loaded.
    /// </summary>
    private int _freeRideParkingNr;
    /// <summary>
    /// Place indexes already taken in this free-ride round (previous target, new target, parked
    /// cars), so no two objects share a place.
    /// </summary>
    private List<int> _freeRideStaticCarsPositions;
    /// <summary>
    /// The last generated maze, reused by RedrawMazeWithWiderWalls through GetLastMaze so a redraw
    /// keeps the same layout.
    /// </summary>
    private Maze _lastMaze;

    public enum LevelEnum
    {
      First,
      Current,
      Next
    }

    public bool Initialized { get; private set; }
    public int LevelsCount { get; private set; }
    public int MazePointCount { get; private set; }
    public int MazeBonusStars { get; private set; }
    public SerialLevel Level { get; private set; }
    public SerialMaze MazeLevel { get; private set; }
    public ParkingPlace Parking { get; private set; }
    public string StageName { get { return _stageName; } }

    /// <summary>
    /// Must be called before any LoadLevel, because it creates _tmpObjects, _tmpHolder and _stage,
    /// which every later method uses.
    /// </summary>
    public void InitializeStage(GameManager gameManager, AppRunner.GameModeType gameMode, int startWithLevel, float wallWidth)
    {
      _gameManager = gameManager;
      _gameMode = gameMode;
      _stage = gameManager.Runner.LoadLevelXml();
      _tmpObjects = new List<GameObject>();

      // The holder is not added to _tmpObjects, so it survives level reloads and only its children
      // are replaced.
      _tmpHolder = new GameObject("TempHolder").transform;
      _tmpHolder.gameObject.isStatic = true;

      if (_gameMode == AppRunner.GameModeType.FreeRide)
      {
        _freeRideParkingNr = -1;
        // Free ride has one level entry whose finish and cars are randomised per load, so
        // numbering always starts at 1.
        startWithLevel = 1;
        Level = _stage.FreeRide.Level;
        // Runs only once here, because the free-ride Level object stays the same and LoadLevel
        // never re-applies disabled objects in this mode.
        PrepareStageObjects();
      }
      else
      {
        short carId = AppRunner.CarInfo.Type;
        foreach (var level in _stage.Levels)
        {
          // Each level's Time is taken from the Times entry for the current car; a level with no
          // entry for that car gets fixed fallback thresholds instead.
          if (level.Times.Any(t => t.CarId == carId))
          {
            SerialTime time = level.Times.First(t => t.CarId == carId);
            level.Time = new SerialTime(carId, time.First, time.Second, time.Third);
            // When the Difficulty option is 0, each of the three thresholds is extended by
            // DifficultyNormalSeconds.
            if (UserInterfaceHelper.Managers.Profiles.Options.Difficulty == 0)
            {
              level.Time.First += (short)AppRunner.GameConfig.DifficultyNormalSeconds;
              level.Time.Second += (short)AppRunner.GameConfig.DifficultyNormalSeconds;
              level.Time.Third += (short)AppRunner.GameConfig.DifficultyNormalSeconds;
            }
          }
          else
          {
            level.Time = new SerialTime(carId, 600, 900, 1200);
          }
        }
      }

      _stageName = _stage.StageName;
      _levelNumber = startWithLevel;
      _mazeWallWidth = wallWidth;
      // LostInAction counts maze entries; every other mode counts Levels, which also drives
      // wrap-around in LoadLevel.
      LevelsCount = _gameMode == AppRunner.GameModeType.LostInAction ? _stage.Maze.Count : _stage.Levels.Count;
      Initialized = true;
    }

    /// <summary>
    /// Resolves the relative request against _levelNumber; Next beyond LevelsCount wraps to level 1
    /// inside LoadLevel(int).
    /// </summary>
    public void LoadLevel(LevelEnum level)
    {
      switch (level)
      {
        case LevelEnum.First:
          LoadLevel(1);
          break;
        case LevelEnum.Current:
          LoadLevel(_levelNumber);
          break;
        case LevelEnum.Next:
          LoadLevel(_levelNumber + 1);
          break;
      }
    }

    public void LoadLevel(int level)
    {
      // Clearing the previous level first keeps objects from piling up across reloads; the holder
      // itself stays.
      foreach (GameObject obj in _tmpObjects)
      {
        Destroy(obj);
      }
      _tmpObjects.Clear();

      if (_gameMode == AppRunner.GameModeType.FreeRide)
      {
        _freeRideStaticCarsPositions = new List<int>();
        // The previous target is reserved so neither the new target nor a parked car lands on it;
        // on the first load -1 is reserved, which matches no place.
        _freeRideStaticCarsPositions.Add(_freeRideParkingNr);

        int newParkingPlaceNr = Random.Range(0, _stage.FreeRide.Places.Count);
        // Draws again until the target differs from the previous one.
        while (newParkingPlaceNr == _freeRideParkingNr)
        {
          newParkingPlaceNr = Random.Range(0, _stage.FreeRide.Places.Count);
        }
        _freeRideParkingNr = newParkingPlaceNr;
        _freeRideStaticCarsPositions.Add(_freeRideParkingNr);
        SerialObject place = _stage.FreeRide.Places[_freeRideParkingNr];
        // The finish keeps the place rotation or turns it 180° around Y with equal odds; one more
        // flag passed to SerialFinish is also a coin flip.
        Level.Finish = new SerialFinish(place.Position, Random.Range(0, 100) < 50 ? place.Rotation : new Vector3(place.RotX, place.RotY + 180, place.RotZ), "ParkingPlace", Random.Range(0, 100) < 50, true, true, true, true);

        // Two places are already reserved, so the count scales with the rest; Random.Range on ints
        // excludes the maximum. Example: 10 places gives (int)(8*0.25)=2 and (int)(8*0.75)=6, so 2
        // to 5 parked cars.
        int staticCarsCount = Random.Range((int)((_stage.FreeRide.Places.Count - 2) * 0.25f), (int)((_stage.FreeRide.Places.Count - 2) * 0.75f));
        Level.StaticCars = new List<SerialStaticCar>();
        for (int i = 0; i < staticCarsCount; i++)
        {
          // Rejection sampling picks a place not yet reserved, then a random car prefab from
          // StaticCarsObjects.
          int newCarPlaceNr = Random.Range(0, _stage.FreeRide.Places.Count);
          while (_freeRideStaticCarsPositions.Contains(newCarPlaceNr))
          {
            newCarPlaceNr = Random.Range(0, _stage.FreeRide.Places.Count);
          }
          _freeRideStaticCarsPositions.Add(newCarPlaceNr);
          SerialObject carPlace = _stage.FreeRide.Places[newCarPlaceNr];
          string carName = StaticCarsObjects[Random.Range(0, StaticCarsObjects.Length)].ID;
          Level.StaticCars.Add(new SerialStaticCar(carPlace.Position, Random.Range(0, 100) < 50 ? carPlace.Rotation : new Vector3(carPlace.RotX, carPlace.RotY + 180, carPlace.RotZ), carName));
        }

        PrepareParkingPlace();
        PrepareStaticCars();
      }
      else if (_gameMode == AppRunner.GameModeType.TimeAttack || _gameMode == AppRunner.GameModeType.ValetParking)
      {
        _levelNumber = level;
        // Level numbers are 1-based, so Levels[_levelNumber - 1] is the matching entry.
        if (_levelNumber > LevelsCount) _levelNumber = 1; //gra zaczyna się od nowa

        Level = _stage.Levels[_levelNumber - 1];
        PrepareParkingPlace();
        PrepareStageObjects();
        PrepareParkingObjects();
        PrepareStaticCars();
      }
      else if (_gameMode == AppRunner.GameModeType.LostInAction)
      {
        _levelNumber = level;
        if (_levelNumber > LevelsCount) _levelNumber = 1; //gra zaczyna się od nowa

        MazeLevel = _stage.Maze[_levelNumber - 1];
        // The maze is built from the local origin; every wall, ground piece and waypoint position
        // is offset by these start values.
        _mazeStartX = 0;
        _mazeStartY = 0;
        _lastMaze = new Maze();
        PrepareMazeGround();
        InstantiateWalls(_lastMaze.GenerateMaze(MazeLevel.SizeX, MazeLevel.SizeY, 0));
        // Solves from cell (SizeX-1, 0), next to the entrance corridor, to cell (0, SizeY-1), next
        // to the exit corridor.
        DrawPath(_lastMaze.Solve(MazeLevel.SizeX - 1, 0, 0, MazeLevel.SizeY - 1));
        // Star cells are drawn only on a fresh load; the redraw path reuses them.
        PrepareAddRewards();
        CreateAddRewards();
      }
    }

    /// <summary>
    /// Rebuilds the current maze with walls 10% wider, then restores the width; for example 4.0
    /// becomes 4.4 during the rebuild and 4.0 afterwards. The ground pieces are scene objects, so
    /// they keep the widened scale until the next PrepareMazeGround.
    /// </summary>
    public void RedrawMazeWithWiderWalls()
    {
      foreach (GameObject obj in _tmpObjects)
      {
        Destroy(obj);
      }
      _tmpObjects.Clear();

      float savedWidth = _mazeWallWidth;
      _mazeWallWidth += _mazeWallWidth * 0.1f;
      PrepareMazeGround();
      InstantiateWalls(_lastMaze.GetLastMaze());
      DrawPath(_lastMaze.Solve(MazeLevel.SizeX - 1, 0, 0, MazeLevel.SizeY - 1));
      CreateAddRewards();
      _mazeWallWidth = savedWidth;
    }

    /// <summary>
    /// Reports the number stored in the loaded level data rather than _levelNumber; free ride
    /// always reports 1 and an unknown mode throws.
    /// </summary>
    public int GetCurrentLevelByGameMode()
    {
      switch (_gameMode)
      {
        case AppRunner.GameModeType.TimeAttack:
          return Level.Number;
        case AppRunner.GameModeType.FreeRide:
          return 1;
        case AppRunner.GameModeType.LostInAction:
          return MazeLevel.Number;
        case AppRunner.GameModeType.ValetParking:
          return Level.Number;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Only stores the number; nothing is spawned until LoadLevel(LevelEnum.Current) or Next reads
    /// it.
    /// </summary>
    public void SetCurrentLevel(int nr)
    {
      _levelNumber = nr;
    }

    private void PrepareParkingPlace()
    {
      // Instantiates the finish prefab whose ID matches Level.Finish.ID and exposes its
      // ParkingPlace component as Parking.
      PrefabObjects prefab = PrefabObjects.First(p => p.ID == Level.Finish.ID);
      if (prefab == null) Debug.LogException(new Exception("Missing parking place prefab!"));

      GameObject finish = Instantiate(prefab.Object, Level.Finish.Position, Quaternion.Euler(Level.Finish.Rotation)) as GameObject;
      finish.transform.parent = _tmpHolder;
      _tmpObjects.Add(finish);

      Parking = finish.GetComponent<ParkingPlace>();
      Parking.Initialize(Level.Finish);
    }

    private void PrepareStageObjects()
    {
      // DisabledStageObjects is a comma list of IDs matched exactly, so "Trees,Fence" disables
      // those two while "Trees, Fence" would not match Fence. Every scene object not listed is
      // switched back on.
      string[] disabledObjects = Level.DisabledStageObjects.Split(',');
      foreach (StageObjects obj in StageObjects)
      {
        obj.Object.gameObject.SetActive(!disabledObjects.Contains(obj.ID));
      }
    }

    private void PrepareParkingObjects()
    {
      string prefabID = string.Empty;
      GameObject prefabObj = null;
      // Sorting by ID groups equal prefabs, so the prefab lookup runs once per distinct ID and its
      // result is cached in prefabObj.
      foreach (SerialPrefabObject prefabData in Level.StagePrefabs.OrderBy(s => s.ID))
      {
        if (prefabID != prefabData.ID)
        {
          PrefabObjects prefab = PrefabObjects.First(p => p.ID == prefabData.ID);
          if (prefab == null) Debug.LogException(new Exception("Missing stage prefab!"));

          prefabID = prefabData.ID;
          prefabObj = prefab.Object;
        }

        GameObject obj = Instantiate(prefabObj, prefabData.Position, Quaternion.Euler(prefabData.Rotation)) as GameObject;
        obj.transform.parent = _tmpHolder;

        // Spawned obstacles get the GameManager reference here, since prefabs cannot hold a scene
        // reference.
        Obstacle targetTag = obj.GetComponent<Obstacle>();
        if (targetTag != null)
        {
          targetTag.GameManager = _gameManager;
        }

        _tmpObjects.Add(obj);
      }
    }

    private void PrepareStaticCars()
    {
      string prefabID = string.Empty;
      GameObject prefabObj = null;
      // Parked cars are split into a static holder, which is batched, and a movable holder for
      // cars driven by triggers, which must stay non-static to move.
      Transform staticCars = new GameObject("StaticCarsHolder").transform;
      staticCars.parent = _tmpHolder;
      staticCars.gameObject.isStatic = true;

      Transform movableCars = new GameObject("MovableCarsHolder").transform;
      movableCars.parent = _tmpHolder;

      foreach (SerialStaticCar carData in Level.StaticCars.OrderBy(s => s.ID))
      {
        if (prefabID != carData.ID)
        {
          PrefabObjects prefab = StaticCarsObjects.First(p => p.ID == carData.ID);
          if (prefab == null) Debug.LogException(new Exception("Missing stage prefab!"));

          prefabID = carData.ID;
          prefabObj = prefab.Object;
        }

        GameObject obj = Instantiate(prefabObj, carData.Position, Quaternion.Euler(carData.Rotation)) as GameObject;

        if (carData.Trigger != null)
        {
          obj.transform.parent = movableCars;
          PrepareActionTrigger(obj, carData.Trigger);
        }
        else
        {
          obj.transform.parent = staticCars;
          obj.isStatic = true;
        }
        _tmpObjects.Add(obj);
      }

      // The holders are tracked so the next reload destroys them along with their cars.
      _tmpObjects.Add(staticCars.gameObject);
      _tmpObjects.Add(movableCars.gameObject);

      StartCoroutine(CombineStatic(staticCars.gameObject, 1.0f, true));
    }

    /// <summary>
    /// Builds an invisible box trigger tagged "IgnoreCrash" that hands the target car, loop flag
    /// and actions to a StageTrigger. The box uses the default collider size scaled by
    /// trigger.Scale, placed in _tmpHolder's local space.
    /// </summary>
    private void PrepareActionTrigger(GameObject target, SerialTrigger trigger)
    {
      GameObject trg = new GameObject();
      Transform holder = trg.transform;
      StageTrigger targetTag = (StageTrigger)trg.AddComponent(typeof(StageTrigger));
      BoxCollider collider = (BoxCollider)trg.AddComponent(typeof(BoxCollider));
      trg.name = "ActionTrigger";
      trg.tag = "IgnoreCrash";
      holder.parent = _tmpHolder;
      holder.localPosition = trigger.Position;
      holder.localEulerAngles = trigger.Rotation;
      holder.localScale = trigger.Scale;

      targetTag.Target = target;
      targetTag.Loop = trigger.Loop;
      targetTag.Actions = trigger.Actions;

      collider.isTrigger = true;
      _tmpObjects.Add(trg);
    }

    /// <summary>
    /// The wait lets freshly spawned children settle before merging. The null check covers a holder
    /// destroyed by a reload during the wait, since a destroyed Unity object compares equal to
    /// null.
    /// </summary>
    private IEnumerator CombineStatic(GameObject parent, float wait, bool disableEnable)
    {
      yield return new WaitForSeconds(wait);

      if (parent == null) yield break;

      // GetComponentsInChildren includes the parent's own Transform, so the root is passed along
      // with all descendants.
      StaticBatchingUtility.Combine(parent.GetComponentsInChildren<Transform>().Select(child => child.gameObject).ToArray(), parent);

      if (disableEnable)
      {
        parent.SetActive(false);
        parent.SetActive(true);
      }
    }

    /// <summary>
    /// Sizes the main ground to the maze and puts the start and finish pads outside it. Example
    /// with SizeX=SizeY=10 and width 4: main ground is 40.3 by 40.3, the start pad sits at x=40.3,
    /// and FinishPlace sits at z=(10+1)*4+2=46.
    /// </summary>
    private void PrepareMazeGround()
    {
      const float margin = 0.3f;
      GameObject groundMain;

      //Ustawienie terenu głównego labiryntu
      StageObjects ground = StageObjects.FirstOrDefault(g => g.ID == "Ground");
      // Unlike the prefab lookups, missing scene ground pieces stop the build with an exception.
      if (ground == null) throw new Exception("Missing ground object!");

      ground.Object.localScale = new Vector3(MazeLevel.SizeX * _mazeWallWidth + margin, ground.Object.localScale.y, MazeLevel.SizeY * _mazeWallWidth + margin);
      groundMain = ground.Object.gameObject;

      //Ustawienie terenu początku labiryntu
      StageObjects groundStart = StageObjects.FirstOrDefault(g => g.ID == "GroundStart");
      if (groundStart == null) throw new Exception("Missing ground object!");

      groundStart.Object.localScale = new Vector3(2 * _mazeWallWidth, groundStart.Object.localScale.y, _mazeWallWidth + margin);
      groundStart.Object.localPosition = new Vector3(MazeLevel.SizeX * _mazeWallWidth + margin, 0, 0);

      //Ustawienie terenu końca labiryntu
      StageObjects groundFinish = StageObjects.FirstOrDefault(g => g.ID == "GroundFinish");
      if (groundFinish == null) throw new Exception("Missing ground object!");

      groundFinish.Object.localScale = new Vector3(_mazeWallWidth + margin, groundFinish.Object.localScale.y, 2 * _mazeWallWidth - margin);
      groundFinish.Object.localPosition = new Vector3(0, 0, MazeLevel.SizeY * _mazeWallWidth + margin);

      StageObjects finishPlace = StageObjects.FirstOrDefault(g => g.ID == "FinishPlace");
      if (finishPlace == null) throw new Exception("Missing FinishPlace object!");

      finishPlace.Object.localPosition = new Vector3(_mazeWallWidth * 0.5f + _mazeStartX, finishPlace.Object.localPosition.y, (MazeLevel.SizeY + 1) * _mazeWallWidth + _mazeWallWidth * 0.5f + _mazeStartY);

      // Batched later than the walls without the off/on toggle; the ground is a scene object, so
      // it is not in _tmpObjects.
      StartCoroutine(CombineStatic(groundMain, 1.5f, false));
    }

    /// <summary>
    /// Bit 1 of a cell marks an opening on its lower Z edge and bit 2 an opening on its lower X
    /// edge; each cleared bit becomes a wall at the cell's corner, turned 270° for X edges.
    /// </summary>
    private void InstantiateWalls(byte[,] mazeData)
    {
      const float margin = 0.3f;

      PrefabObjects prefab = PrefabObjects.FirstOrDefault(p => p.ID == MazeLevel.WallName);
      if (prefab == null) Debug.LogException(new Exception("Missing wall prefab!"));

      GameObject wall1 = prefab.Object;
      Transform holder = new GameObject("WallsHolder").transform;
      holder.parent = _tmpHolder;
      holder.gameObject.isStatic = true;
      _tmpObjects.Add(holder.gameObject);

      for (int i = 0; i < MazeLevel.SizeX; i++)
      {
        for (int j = 0; j < MazeLevel.SizeY; j++)
        {
          if ((mazeData[i, j] & 1) == 0)
          {
            CreateSingleWall(wall1, holder, new Vector3(i * _mazeWallWidth + _mazeStartX, 0, j * _mazeWallWidth + _mazeStartY),
                             Quaternion.Euler(0.0f, 0.0f, 0.0f));
          }
          if ((mazeData[i, j] & 2) == 0)
          {
            CreateSingleWall(wall1, holder, new Vector3(i * _mazeWallWidth + _mazeStartX, 0, j * _mazeWallWidth + _mazeStartY),
                             Quaternion.Euler(0.0f, 270.0f, 0.0f));
          }
        }
      }

      // Outer walls on the far Z edge start at column 1, leaving column 0 open as the exit.
      for (int i = 1; i < MazeLevel.SizeX; i++)
      {
        CreateSingleWall(wall1, holder, new Vector3(i * _mazeWallWidth + _mazeStartX, 0,
                         MazeLevel.SizeY * _mazeWallWidth + _mazeStartY), Quaternion.Euler(0.0f, 0.0f, 0.0f));
      }

      // Outer walls on the far X edge start at row 1, leaving row 0 open as the entrance.
      for (int i = 1; i < MazeLevel.SizeY; i++)
      {
        CreateSingleWall(wall1, holder, new Vector3(MazeLevel.SizeX * _mazeWallWidth + _mazeStartX, 0,
                         i * _mazeWallWidth + _mazeStartY), Quaternion.Euler(0.0f, 270.0f, 0.0f));
      }

      // These five walls enclose the corridor beyond the entrance opening, matching the
      // 2-cell-wide GroundStart pad.
      CreateSingleWall(wall1, holder, new Vector3(MazeLevel.SizeX * _mazeWallWidth + _mazeStartX, 0, _mazeStartY), Quaternion.Euler(0.0f, 0.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3((MazeLevel.SizeX + 1) * _mazeWallWidth + _mazeStartX, 0, _mazeStartY), Quaternion.Euler(0.0f, 0.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3(MazeLevel.SizeX * _mazeWallWidth + _mazeStartX, 0, _mazeStartY + _mazeWallWidth), Quaternion.Euler(0.0f, 0.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3((MazeLevel.SizeX + 1) * _mazeWallWidth + _mazeStartX, 0, _mazeStartY + _mazeWallWidth),
                       Quaternion.Euler(0.0f, 0.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3((MazeLevel.SizeX + 2) * _mazeWallWidth + _mazeStartX, 0, _mazeStartY), Quaternion.Euler(0.0f, 270.0f, 0.0f));

      // These five walls enclose the corridor beyond the exit opening over column 0, matching the
      // GroundFinish pad.
      CreateSingleWall(wall1, holder, new Vector3(_mazeStartX, 0, _mazeStartY + MazeLevel.SizeY * _mazeWallWidth), Quaternion.Euler(0.0f, 270.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3(_mazeStartX, 0, _mazeStartY + (MazeLevel.SizeY + 1) * _mazeWallWidth), Quaternion.Euler(0.0f, 270.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3(_mazeStartX + _mazeWallWidth, 0, _mazeStartY + MazeLevel.SizeY * _mazeWallWidth), Quaternion.Euler(0.0f, 270.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3(_mazeStartX + _mazeWallWidth, 0, _mazeStartY + (MazeLevel.SizeY + 1) * _mazeWallWidth),
                       Quaternion.Euler(0.0f, 270.0f, 0.0f));
      CreateSingleWall(wall1, holder, new Vector3(_mazeStartX, 0, _mazeStartY + (MazeLevel.SizeY + 2) * _mazeWallWidth - margin), Quaternion.Euler(0.0f, 0.0f, 0.0f));

      StartCoroutine(CombineStatic(holder.gameObject, 1.0f, true));
    }

    /// <summary>
    /// Every wall is shifted 0.3 on X and stretched on X to 0.2 of the cell width, for example 0.8
    /// for a width of 4, so thickness follows _mazeWallWidth.
    /// </summary>
    private void CreateSingleWall(GameObject wallPrefab, Transform holder, Vector3 pos, Quaternion rot)
    {
      GameObject newWall = Instantiate(wallPrefab, pos + new Vector3(0.3f, 0, 0), rot) as GameObject;
      newWall.transform.parent = holder;
      newWall.transform.localScale = new Vector3(_mazeWallWidth * 0.2f, 1, 1);
      _tmpObjects.Add(newWall);
    }

    private void DrawPath(List<MazeCellPosition> path)
    {
      PrefabObjects prefab = PrefabObjects.FirstOrDefault(p => p.ID == MazeLevel.PointName);
      if (prefab == null) Debug.LogException(new Exception("Missing point prefab!"));
      // This sets the collider on the prefab asset itself, so every instance below copies a
      // trigger box one cell wide.
      prefab.Object.GetComponent<BoxCollider>().size = Vector3.one * _mazeWallWidth;
      // Two cells past the top edge of column 0 lead the path through the exit corridor.
      // MazePointCount includes them, so a 15-cell solution gives 17 waypoints.
      path.Add(new MazeCellPosition(0, MazeLevel.SizeY));
      path.Add(new MazeCellPosition(0, MazeLevel.SizeY + 1));
      MazePointCount = path.Count;

      Transform holder = new GameObject("PointsHolder").transform;
      holder.parent = _tmpHolder;
      holder.gameObject.isStatic = true;
      _tmpObjects.Add(holder.gameObject);

      foreach (MazeCellPosition cell in path)
      {
        // Waypoints sit at cell centres on X and Z and keep the prefab's own height.
        var pos = new Vector3(cell.x * _mazeWallWidth + _mazeWallWidth * 0.5f + _mazeStartX, prefab.Object.transform.position.y, cell.y * _mazeWallWidth + _mazeWallWidth * 0.5f + _mazeStartY);

        GameObject cube = Instantiate(prefab.Object, pos, Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
        cube.transform.parent = holder;

        MazeWaypoint targetTag = cube.GetComponent(typeof(MazeWaypoint)) as MazeWaypoint;
        targetTag.GameManager = _gameManager;
        _tmpObjects.Add(cube);
      }

      StartCoroutine(CombineStatic(holder.gameObject, 2.0f, true));
    }

    private void PrepareAddRewards()
    {
      MazeBonusStars = 0;
      _addRewardsPositions = new List<Vector2>();

      if (MazeLevel.AddStars > 0)
      {

        for (int i = 0; i < MazeLevel.AddStars; i++)
        {
          // Each possible star appears with chance 1/AddStarsProb, because the int Range returns 0
          // once in that many values. For example AddStars=3 and AddStarsProb=4 gives each star a
          // 25% chance.
          if (Random.Range(0, (int)MazeLevel.AddStarsProb) != 0) continue;
          MazeBonusStars++;
          int posX;
          int posY;
          // Redraws until the cell is not already used by another star.
          do
          {
            posX = Random.Range(0, (int)MazeLevel.SizeX) % MazeLevel.SizeX;
            posY = Random.Range(0, (int)MazeLevel.SizeY) % MazeLevel.SizeY;
          } while (_addRewardsPositions.Contains(new Vector2(posX, posY)));

          _addRewardsPositions.Add(new Vector2(posX, posY));
        }
      }
    }

    /// <summary>
    /// Places one star per saved cell at the cell centre at height 0, parented directly to
    /// _tmpHolder so it is never batched.
    /// </summary>
    private void CreateAddRewards()
    {
      const float margin = 0.5f;
      float offset = _mazeWallWidth * margin;

      PrefabObjects prefab = PrefabObjects.FirstOrDefault(p => p.ID == MazeLevel.StarName);
      if (prefab == null) Debug.LogException(new Exception("Missing star prefab!"));

      foreach (Vector2 pos in _addRewardsPositions)
      {
        GameObject star = Instantiate(prefab.Object, new Vector3(pos.x * _mazeWallWidth + offset, 0, pos.y * _mazeWallWidth + offset), Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
        star.transform.parent = _tmpHolder;

        Obstacle targetTag = (star.GetComponent(typeof(Obstacle))) as Obstacle;
        targetTag.GameManager = _gameManager;
        _tmpObjects.Add(star);
      }
    }

    /// <summary>
    /// Repeats an immediate batch with the off/on toggle every 10 seconds until the coroutine is
    /// stopped or this component is destroyed.
    /// </summary>
    private IEnumerator MaintainStaticWaypoints(GameObject holder)
    {
      while (true)
      {
        yield return StartCoroutine(CombineStatic(holder, 0, true));
        yield return new WaitForSeconds(10);
      }
    }
  }

  /// <summary>
  /// Scene object that the stage toggles or resizes, keyed by ID for lookups such as "Ground".
  /// </summary>
  [Serializable]
  public class StageObjects
  {
    public string ID;
    public Transform Object;
  }

  /// <summary>
  /// Prefab looked up by the ID string stored in level data.
  /// </summary>
  [Serializable]
  public class PrefabObjects
  {
    public string ID;
    public GameObject Object;
  }

  /// <summary>
  /// Root of the stage XML. The collections are pre-initialised, so an absent element leaves an
  /// empty list or a default free-ride entry rather than null.
  /// </summary>
  [XmlRoot("scene")]
  public class StageSerializable
  {
    [XmlAttribute("name")]
    public string StageName;

    [XmlArray("levels"), XmlArrayItem("level")]
    public List<SerialLevel> Levels = new List<SerialLevel>();

    [XmlElement("freeride")]
    public SerialFreeRide FreeRide = new SerialFreeRide();

    [XmlArray("maze"), XmlArrayItem("level")]
    public List<SerialMaze> Maze = new List<SerialMaze>();
  }
}
