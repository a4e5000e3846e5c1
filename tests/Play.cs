using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using Management;
using Profiles;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the game from the start program as a player would, in a fresh profile folder.</summary>
    public static class Play
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "parking-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new start of the program: the engine and the game's static state as a new process has them.</summary>
        public static string Start(string folder = null)
        {
            folder = folder ?? NewFolder();
            Engine.Reset();
            ResetStatics();
            OnePF.OpenIAB.ResetForTests();
            Plugins.Google.Android.GoogleAndroid.ResetForTests();
            Host.Program.Start(folder);
            Run("seconds 3");
            return folder;
        }

        /// <summary>Starts with a new profile and skips the tutorial: the main menu is up.</summary>
        public static string StartToMainMenu(string folder = null)
        {
            folder = Start(folder);
            if (!Profiles.Player.TutorialDone)
            {
                Run("send AppMenu/TutorialWindow BtnSkipTutorial");
                Run("seconds 3");
            }
            return folder;
        }

        public static string Run(string command)
        {
            return Host.Program.Run(command);
        }

        /// <summary>Runs each command, then 3 seconds.</summary>
        public static void Go(params string[] commands)
        {
            foreach (var command in commands)
            {
                Run(command);
                Run("seconds 3");
            }
        }

        /// <summary>From the main menu: the free starter (Listek) picked and unlocked in the garage.</summary>
        public static void UnlockStarter()
        {
            Go("click AppMenu/MainMenu/InterfaceObject/BtnGarage", "click AppMenu/GarageMenu/BtnCars",
                "click AppMenu/CarPicker/InterfaceObject/Tiles0/Button",
                "send AppMenu/GarageMenu/UnlockPanel BtnUnlockClick", "send AppMenu/GarageMenu/UnlockWindow BtnUnlockOk");
        }

        /// <summary>A new player who has unlocked the free starter in the garage (Listek: fuel 8, damage 10, group 1).</summary>
        public static string StartWithStarter()
        {
            var folder = StartToMainMenu();
            UnlockStarter();
            return folder;
        }

        /// <summary>Stops the game server's stand-in a test started.</summary>
        public static void StopServer()
        {
            Host.Program.Server?.Stop();
            Host.Program.Server = null;
            Host.Program.Notification = null;
        }

        public static AppMenu Menu
        {
            get { return UnityEngine.Object.FindObjectOfType<AppMenu>(); }
        }

        public static ProfileManager Profiles
        {
            get { return UnityEngine.Object.FindObjectOfType<ProfileManager>(); }
        }

        private static List<(FieldInfo Field, object Value)> _statics;

        /// <summary>
        /// The game's static fields as a new process has them: each type's initial values are
        /// taken once, before the first start, and put back at every start (a fresh object or an
        /// emptied list where the initial value is one).
        /// </summary>
        private static void ResetStatics()
        {
            if (_statics == null)
            {
                _statics = new List<(FieldInfo, object)>();
                foreach (var type in typeof(AppRunner).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsLiteral)
                            _statics.Add((field, field.GetValue(null)));
                }
            }
            foreach (var (field, value) in _statics)
            {
                if (value is IList list && field.IsInitOnly)
                    list.Clear();
                else if (field.IsInitOnly)
                    continue;
                else if (value != null && !(value is string) && !value.GetType().IsValueType && value.GetType().GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(null, Activator.CreateInstance(value.GetType()));
                else
                    field.SetValue(null, value);
            }
        }
    }
}
