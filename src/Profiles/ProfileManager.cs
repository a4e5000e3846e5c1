/*
 * Keeps the player profile and options in memory, loads them from encrypted files in the profile
 * folder, and saves the player after currency changes and game results. Initialize loads the
 * player and checks whether its account key matches this device or a known account. If not, it
 * moves the whole profile folder to a numbered copy and starts over in a recreated folder. Loading
 * also migrates older profiles to the current game version. The Action methods update balances and
 * statistics, raise OwnedItemsChanges, animate the toolbar and save, while UpdateLastGame and
 * UpdateDistance only change memory and leave saving to a later Save.
 */
using System;
using System.IO;
using Base;
using Management;
using UnityEngine;
using Utils;
using System.Linq;

namespace Profiles
{
    using UserInterface;

    public class ProfileManager : BaseBehaviour
    {
        /// <summary>
        /// Played by InformAboutChanges when stars or coins change.
        /// </summary>
        public AudioClip CurrencySound;

        /// <summary>
        /// Raised by ActionExperience, ActionEarn, ActionSpend and ActionBuy, and through
        /// ActionEarn by ActionPark. Checked for null before each call.
        /// </summary>
        public Action OwnedItemsChanges;

        public ProfilePlayer Player;

        public ProfileOptions Options;

        /// <summary>
        /// Makes Initialize do its work only once per component.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Cached after the first successful lookup. While no toolbar exists, it stays null and the
        /// scene is searched again on each call.
        /// </summary>
        private ToolbarHelper _toolbar;

        /// <summary>
        /// Ensures the profile folder exists. Initialize calls it again after moving the folder
        /// away, so that a new folder is created.
        /// </summary>
        private void Awake()
        {
            if (!Directory.Exists( GameVariables.ProfileFolder ))
            {
                Directory.CreateDirectory( GameVariables.ProfileFolder );
            }
        }

        public void Initialize( int gameVersion )
        {
            if (_initialized)
            {
                return;
            }

            InitializePlayer( gameVersion );

            // A key made from the device id (no accounts when it was made) belongs to this device.
            var emptyAccount = Player.AccountKey == Encryption.Md5Sum( SystemInfo.deviceUniqueIdentifier );
            // A key matching the hash of any configured account also counts as belonging to this
            // device.
            foreach (var account in GameVariables.PlayerAccounts)
            {
                if (Player.AccountKey != Encryption.Md5Sum( account ))
                    continue;

                emptyAccount = true;
                break;
            }

            // Otherwise the folder is renamed to the first free numbered name, e.g. with
            // .../profile/ and profile1 already present, it moves to .../profile2/.
            if (!emptyAccount)
            {
                var number = 1;
                while (!emptyAccount)
                {
                    var directory = GameVariables.ProfileFolder.Replace( "/profile/", "/profile" + number + "/" );
                    if (Directory.Exists( directory ))
                    {
                        number++;
                        continue;
                    }

                    Directory.Move( GameVariables.ProfileFolder, directory );
                    emptyAccount = true;
                }

                Awake();
                // Player and options are reloaded from the recreated folder.
                InitializePlayer( gameVersion );
            }

            // The session count rises once per Initialize in memory only; the next Save writes it.
            Player.SessionNr++;

            _initialized = true;
        }

        /// <summary>
        /// Any load failure falls back to defaults: options to a new ProfileOptions, and the player
        /// to a new ProfilePlayer at the current version, which skips migration.
        /// </summary>
        private void InitializePlayer( int gameVersion )
        {
            try
            {
                Options = Serializer.Load<ProfileOptions>( GameVariables.ProfileFolder + "options.pref", Serializer.EncryptionType.Byte );
            }
            catch (Exception)
            {
                Options = new ProfileOptions();
            }

            try
            {
                Player = Serializer.Load<ProfilePlayer>( GameVariables.ProfileFolder + "player.pref", Serializer.EncryptionType.Byte );

                // Migration runs only on a loaded profile. An exception thrown inside it also
                // replaces the player with a new one.
                UpdateProfile( gameVersion );
            }
            catch (Exception)
            {
                Player = new ProfilePlayer { Version = gameVersion };
            }

            // An existing key is kept. A profile without one gets the hash of the first configured
            // account or, if that hash is empty, the hash of the device id.
            if (!string.IsNullOrEmpty( Player.AccountKey ))
                return;

            Player.AccountKey = Encryption.Md5Sum( GameVariables.PlayerAccounts.FirstOrDefault() );

            if (string.IsNullOrEmpty( Player.AccountKey ))
            {
                Player.AccountKey = Encryption.Md5Sum( SystemInfo.deviceUniqueIdentifier );
            }
        }

        /// <summary>
        /// Steps are cumulative and run in order, so a version 5 profile gets both the below-6 and
        /// the below-7 changes.
        /// </summary>
        private void UpdateProfile( int gameVersion )
        {
            if (Player.Version < 6)
            {
                // Below version 6, a player with any unlocked car counts as having done the
                // tutorial car. Each car gains 3 fuel and 3 damage capacity and is refilled and
                // repaired.
                Player.TutorialCarDone = Player.UnlockedCars.Count > 0;

                foreach (var car in Player.UnlockedCars)
                {
                    car.MaxFuel += 3;
                    car.MaxDamage += 3;
                    car.CurrentFuel = car.MaxFuel;
                    car.CurrentDamage = 0;
                }
            }

            // Below version 7, base capacities are reset per car type and upgrades are added back,
            // e.g. a BykGT with UpgradeFuel 2 gets MaxFuel 17. Unlisted types keep their current
            // max, plus upgrades. Fuel is refilled, but CurrentDamage is left as it is.
            if (Player.Version < 7)
            {
                foreach (var car in Player.UnlockedCars)
                {
                    var fuel = car.MaxFuel;
                    var damage = car.MaxDamage;

                    switch ((AppRunner.CarType)car.Type)
                    {
                        case AppRunner.CarType.Listek:
                            fuel = 8;
                            damage = 10;
                            break;
                        case AppRunner.CarType.Martini:
                            fuel = 13;
                            damage = 12;
                            break;
                        case AppRunner.CarType.Czworka:
                            fuel = 9;
                            damage = 8;
                            break;
                        case AppRunner.CarType.Mikrus:
                            fuel = 9;
                            damage = 9;
                            break;
                        case AppRunner.CarType.Zetka:
                            fuel = 12;
                            damage = 13;
                            break;
                        case AppRunner.CarType.Kajman:
                            fuel = 12;
                            damage = 14;
                            break;
                        case AppRunner.CarType.Sweter:
                            fuel = 8;
                            damage = 8;
                            break;
                        case AppRunner.CarType.Karolcia:
                            fuel = 10;
                            damage = 11;
                            break;
                        case AppRunner.CarType.BykGT:
                            fuel = 15;
                            damage = 20;
                            break;
                        case AppRunner.CarType.BenekGT:
                            fuel = 15;
                            damage = 20;
                            break;
                        case AppRunner.CarType.Smark:
                            fuel = 10;
                            damage = 10;
                            break;
                        case AppRunner.CarType.Grzmot:
                            fuel = 12;
                            damage = 10;
                            break;
                        case AppRunner.CarType.HotRod:
                            fuel = 17;
                            damage = 22;
                            break;
                        case AppRunner.CarType.Rawka:
                            fuel = 9;
                            damage = 13;
                            break;
                    }

                    car.MaxFuel = fuel + car.UpgradeFuel;
                    car.MaxDamage = damage + car.UpgradeDamage;
                    car.CurrentFuel = car.MaxFuel;
                }
            }

            // The version is stamped even when no step applied, so each migration step runs only
            // once per profile.
            Player.Version = gameVersion;
        }

        /// <summary>
        /// With the defaults, only the player is written; options are written only when asked for.
        /// </summary>
        public void Save( bool player = true, bool options = false )
        {
            if (player)
            {
                Serializer.Save( Player, GameVariables.ProfileFolder + "player.pref", Serializer.EncryptionType.Byte );
            }

            if (options)
            {
                Serializer.Save( Options, GameVariables.ProfileFolder + "options.pref", Serializer.EncryptionType.Byte );
            }
        }

        /// <summary>
        /// Saves before notifying, whereas ActionEarn, ActionSpend and ActionBuy notify first and
        /// save last.
        /// </summary>
        public void ActionExperience( int xp )
        {
            Player.Experience += xp;
            Player.UpdatePlayerLevel();

            Save( true, false );

            if (OwnedItemsChanges != null)
            {
                OwnedItemsChanges();
            }
            InformAboutChanges( 0, 0, xp );
        }

        /// <summary>
        /// Earned currency raises the owned balances, the all-time totals and the Won statistics.
        /// xp is added only when positive.
        /// </summary>
        public void ActionEarn( int stars, int coins, int xp = 0 )
        {
            Player.OwnedCoins += coins;
            Player.OwnedStars += stars;
            Player.TotalCoins += coins;
            Player.TotalStars += stars;

            if (xp > 0)
            {
                Player.Experience += xp;
                Player.UpdatePlayerLevel();
            }

            Player.Statistics.Items.CoinsWon += coins;
            Player.Statistics.Items.StarsWon += stars;

            if (OwnedItemsChanges != null)
            {
                OwnedItemsChanges();
            }
            InformAboutChanges( stars, coins, xp );

            Save( true, false );
        }

        /// <summary>
        /// No balance check is made, so owned counts drop by exactly the amounts given. Callers
        /// must check affordability first.
        /// </summary>
        public void ActionSpend( int stars = 0, int coins = 0, int earnXp = 0 )
        {
            Player.OwnedCoins -= coins;
            Player.OwnedStars -= stars;
            Player.Statistics.Items.CoinsSpend += coins;
            Player.Statistics.Items.StarsSpend += stars;

            if (earnXp > 0)
            {
                Player.Experience += earnXp;
                Player.UpdatePlayerLevel();
            }

            if (OwnedItemsChanges != null)
            {
                OwnedItemsChanges();
            }
            // Negative values make the toolbar show a decrease.
            InformAboutChanges( -stars, -coins, earnXp );

            Save( true, false );
        }

        /// <summary>
        /// Used for store purchases: bought currency counts toward the totals and the Bought
        /// statistics but gives no xp.
        /// </summary>
        public void ActionBuy( int stars, int coins )
        {
            Player.OwnedCoins += coins;
            Player.OwnedStars += stars;
            Player.TotalCoins += coins;
            Player.TotalStars += stars;
            Player.Statistics.Items.CoinsBought += coins;
            Player.Statistics.Items.StarsBought += stars;

            if (OwnedItemsChanges != null)
            {
                OwnedItemsChanges();
            }
            InformAboutChanges( stars, coins, 0 );

            Save( true, false );
        }

        public void ActionPark( int stars, int coins, int xp, float distance, AppRunner.GameModeType gameMode, byte car )
        {
            ProfileStatisticsTotalsByMode gameTotals;
            // The game mode picks which per-mode totals to update. An unknown mode throws before
            // anything changes.
            switch (gameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    gameTotals = Player.Statistics.Totals.GamesTimeAttack;
                    break;
                case AppRunner.GameModeType.FreeRide:
                    gameTotals = Player.Statistics.Totals.GamesFreeRide;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    gameTotals = Player.Statistics.Totals.GamesLostInAction;
                    break;
                case AppRunner.GameModeType.ValetParking:
                    gameTotals = Player.Statistics.Totals.GamesValetParking;
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "gameMode" );
            }

            gameTotals.Won++;
            gameTotals.DistanceDriven += distance;

            // Per-car stats are updated only if that car is unlocked; otherwise only the mode
            // totals change.
            var playerCar = Player.UnlockedCars.FirstOrDefault( cr => cr.Type == car );
            if (playerCar != null)
            {
                playerCar.DistanceDriven += distance;
                playerCar.CoinsWon += coins;
                playerCar.StarsWon += stars;
            }

            // Currency, xp, notification and saving are delegated to ActionEarn.
            ActionEarn( stars, coins, xp );
        }

        /// <summary>
        /// Records a loss as TooSlow or Crashed, with the distance still counted. It saves but does
        /// not notify or animate.
        /// </summary>
        public void ActionParkFail( float distance, AppRunner.GameModeType gameMode, byte car, bool tooSlow )
        {
            ProfileStatisticsTotalsByMode gameTotals;
            switch (gameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    gameTotals = Player.Statistics.Totals.GamesTimeAttack;
                    break;
                case AppRunner.GameModeType.FreeRide:
                    gameTotals = Player.Statistics.Totals.GamesFreeRide;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    gameTotals = Player.Statistics.Totals.GamesLostInAction;
                    break;
                case AppRunner.GameModeType.ValetParking:
                    gameTotals = Player.Statistics.Totals.GamesValetParking;
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "gameMode" );
            }

            gameTotals.DistanceDriven += distance;

            var playerCar = Player.UnlockedCars.FirstOrDefault( cr => cr.Type == car );
            if (playerCar != null)
            {
                playerCar.DistanceDriven += distance;
            }

            if (tooSlow)
            {
                gameTotals.TooSlow++;
            }
            else
            {
                gameTotals.Crashed++;
            }

            Save( true, false );
        }

        /// <summary>
        /// Stored in memory only; the next Save persists it.
        /// </summary>
        public void UpdateLastGame( byte car, AppRunner.GameModeType gameMode, AppRunner.StageType stage, byte level )
        {
            Player.LastGame.Car = car;
            Player.LastGame.GameMode = (byte)gameMode;
            Player.LastGame.Stage = (byte)stage;
            Player.LastGame.Level = level;
        }

        /// <summary>
        /// Like ActionPark without earnings or saving; won only bumps the Won count.
        /// </summary>
        public void UpdateDistance( bool won, float distance, AppRunner.GameModeType gameMode, byte car )
        {
            ProfileStatisticsTotalsByMode gameTotals;
            switch (gameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    gameTotals = Player.Statistics.Totals.GamesTimeAttack;
                    break;
                case AppRunner.GameModeType.FreeRide:
                    gameTotals = Player.Statistics.Totals.GamesFreeRide;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    gameTotals = Player.Statistics.Totals.GamesLostInAction;
                    break;
                case AppRunner.GameModeType.ValetParking:
                    gameTotals = Player.Statistics.Totals.GamesValetParking;
                    break;
                default:
                    throw new ArgumentOutOfRangeException( "gameMode" );
            }

            if (won)
            {
                gameTotals.Won++;
            }
            gameTotals.DistanceDriven += distance;

            var playerCar = Player.UnlockedCars.FirstOrDefault( cr => cr.Type == car );
            if (playerCar != null)
            {
                playerCar.DistanceDriven += distance;
            }
        }

        /// <summary>
        /// Animates the toolbar for each nonzero value and plays the sound once if currency
        /// changed. Without a toolbar it does nothing.
        /// </summary>
        private void InformAboutChanges( int stars, int coins, int experience )
        {
            if (_toolbar == null)
            {
                // FindObjectOfType searches the whole scene, which is why the result is cached.
                _toolbar = FindObjectOfType( typeof( ToolbarHelper ) ) as ToolbarHelper;
            }

            if (_toolbar == null)
            {
                return;
            }

            if (stars != 0)
            {
                _toolbar.AnimateToolbarFloatText( ToolbarHelper.ToolbarFloatType.Stars, stars );
            }
            if (coins != 0)
            {
                _toolbar.AnimateToolbarFloatText( ToolbarHelper.ToolbarFloatType.Coins, coins );
            }
            if (experience != 0)
            {
                _toolbar.AnimateToolbarFloatText( ToolbarHelper.ToolbarFloatType.Experience, experience );
            }

            if (stars != 0 || coins != 0)
            {
                NGUITools.PlaySound( CurrencySound );
            }
        }
    }
}
