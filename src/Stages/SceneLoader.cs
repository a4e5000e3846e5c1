/*
 * Sets up a parking stage when its scene starts. It finds the AppRunner, reports the view to
 * Google Analytics, starts a score request for Time Attack, and additively loads the game UI
 * scene, plus the car scene if no car exists yet. The car is moved under PlayerCar, registered in
 * AppRunner.CarInfo, and given its paint, rims, reflections, quality and license plate from the
 * player's profile and options. Only after these steps and the score download finish does it start
 * GameManager.Initialize and hide the loading window.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Cars;
using Management;
using Plugins;
using Plugins.Google.Analytics;
using Profiles;
using UnityEngine;
using Utils;

namespace Stages
{
  public class SceneLoader : MonoBehaviour
  {
    public bool TestMode;
    public bool TestModeLoadCar;
    public GameObject PlayerCar;
    public LayerMask ReflectionsCullingMask;
    public int ReflectionsCubemapSize;
    private WWW _scoresWww;

    private void Start()
    {
      StartCoroutine(InitializeGame());
    }

    /// <summary>
    /// Each yield spreads the work across frames. The order matters: the UI scene must finish
    /// loading before AppGameGui is found, and the car must be in place before its parts are read.
    /// </summary>
    public IEnumerator InitializeGame()
    {
			var appRunner = FindObjectOfType(typeof(AppRunner)) as AppRunner;

			if (appRunner == null)
      {
        Debug.LogException(new System.Exception("AppRunner component not found!"));
      }

      GoogleAnalytics.SendView(appRunner.Stage.ToString());
      GoogleAnalytics.Dispatch();

      // Scores are fetched only for Time Attack with a network available; otherwise _scoresWww
      // stays null and GameManager receives null.
      if(appRunner.GameMode == AppRunner.GameModeType.TimeAttack && Application.internetReachability != NetworkReachability.NotReachable)
      {
        var data = new Dictionary<string, object>
          {
            {"action", "score"},
            {"method", "load"},
            {"pid", 0},
            {"car", appRunner.Car},
            {"stage", (byte)appRunner.Stage}
          };

        var form = new WWWForm();
        // The request body is a JSON object encrypted with GameVariables' key and IV and sent as
        // the data field.
        form.AddField("data", Encryption.Encrypt(data.toJson(), GameVariables.SecretKey, GameVariables.SecretIv));
        _scoresWww = new WWW(appRunner.GameServerUrl, form);
      }

      var lvlAs = Application.LoadLevelAdditiveAsync(AppRunner.GameUISceneName);
      while (!lvlAs.isDone)
      {
        yield return null;
      }


      var gameGui = FindObjectOfType(typeof(AppGameGui)) as AppGameGui;
      gameGui.LoadingWindow.Show(UserInterface.GameLocalization.Game.Labels.InitializingParking);

      yield return new WaitForSeconds(0.1f);

      // A car already in the scene is used as it is; otherwise the car's own scene is loaded
      // additively and searched again.
      var car = FindObjectOfType(typeof(CarPrefab)) as CarPrefab;
      if (car == null)
      {
        lvlAs = Application.LoadLevelAdditiveAsync(appRunner.GetCarStageName());
        while (!lvlAs.isDone)
        {
          yield return null;
        }
        car = FindObjectOfType(typeof(CarPrefab)) as CarPrefab;
      }
      var pos = car.transform.localPosition;
      var rot = car.transform.localRotation;
      // The local position and rotation are read before reparenting and applied again afterwards,
      // with y set to 0.
      pos.y = 0;
      car.transform.parent = PlayerCar.transform;
      car.transform.localPosition = pos;
      car.transform.localRotation = rot;
      AppRunner.CarInfo.Parts = car.GetComponent<CarParts>();
      AppRunner.CarInfo.Prefab = car;
      // In test mode, a car the player does not own gets a profile entry with level-0 fuel and
      // damage and the default colour and rims, and CarInfo is refreshed from the profile.
      if (TestMode && AppRunner.CarInfo.Owned == null)
      {
        var unlockedCar = new ProfilePlayerCar(AppRunner.CarInfo.Type) {CurrentFuel = AppRunner.CarInfo.Prefab.Calibration.UpgradeLevel0.GasPoints, MaxFuel = AppRunner.CarInfo.Prefab.Calibration.UpgradeLevel0.GasPoints, MaxDamage = AppRunner.CarInfo.Prefab.Calibration.UpgradeLevel0.DamagePoints, BodyColorNr = AppRunner.CarInfo.Parts.Materials.DefaultBodyColorNr, RimsSetNr = AppRunner.CarInfo.Parts.Wheels.DefaultSet};
        gameGui.Managers.Profiles.Player.UnlockedCars.Add(unlockedCar);
        appRunner.UpdateCarInfo(gameGui.Managers.Profiles.Player);
      }

      if(AppRunner.CarInfo.Owned != null)
      {
        // Paint and rims come from the owned car's saved indices. The rim material is the first
        // one whose RimColor matches the rim, and First throws if none matches.
        AppRunner.CarInfo.Parts.Materials.SetBodyColor(appRunner.Config.Customization.RepaintColors[AppRunner.CarInfo.Owned.BodyColorNr]);
        var rim = appRunner.Config.Customization.Rims[AppRunner.CarInfo.Owned.RimsSetNr];
        var mat = appRunner.Config.Customization.RimMaterials.First(m => m.RimColor == rim.RimColor);
        AppRunner.CarInfo.Parts.Wheels.SetWheelSet(rim, mat.RimMaterial);
      }

      // RealReflections 0 uses the stage's fixed cubemap. Any other value adds a CarReflection and
      // passes whether the value equals 1.
      if (gameGui.Managers.Profiles.Options.Graphics.RealReflections == 0)
      {
        AppRunner.CarInfo.Parts.SetCubemap(FindObjectOfType<StageManager>().StageCubemap);
      }
      else
      {
        var reflection = AppRunner.CarInfo.Parts.gameObject.AddComponent(typeof(CarReflection)) as CarReflection;
        AppRunner.CarInfo.Parts.SetCubemap(reflection.Initialize(ReflectionsCullingMask, ReflectionsCubemapSize, gameGui.Managers.Profiles.Options.Graphics.RealReflections == 1));
        reflection.Run();
      }

      AppRunner.CarInfo.Parts.SetQuality(gameGui.Managers.Profiles.Options.Graphics.HighQuality);
      // A custom plate is read from plates.png in the profile folder only when the option is on
      // and the file exists; otherwise the default plate is used.
      if (gameGui.Managers.Profiles.Options.Customization.CustomLicensePlate && File.Exists(GameVariables.ProfileFolder+"plates.png"))
      {
        var www = new WWW("file://" + GameVariables.ProfileFolder + "plates.png");
        yield return www;
        AppRunner.CarInfo.Parts.SetLicensePlate(www.texture);
      }
      else
      {
        AppRunner.CarInfo.Parts.SetLicensePlate(appRunner.Config.Customization.DefaultLicensePlate);
      }

      // Waiting only here lets the score download run alongside all the loading above.
      if (_scoresWww != null)
        yield return _scoresWww;

      var gm = FindObjectOfType(typeof(GameManager)) as GameManager;
      StartCoroutine(gm.Initialize(appRunner, PlayerCar, car.gameObject, gameGui, _scoresWww));
      Resources.UnloadUnusedAssets();
      gameGui.LoadingWindow.Hide();

      yield return null;
    }
  }
}
