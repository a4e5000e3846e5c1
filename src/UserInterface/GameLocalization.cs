/*
 * Turns fixed localization keys into display text, grouped into nested static classes by area of
 * the game, such as common buttons, game modes, stages, garage, settings and level-up. Every
 * property and method ends in a call to Localization.Localize, made again on each access, so
 * nothing is cached and the result follows whatever language is active at the moment of the call.
 * Some members forward to others; for example, gift labels reuse currency and mechanic strings.
 * Count helpers pick a singular key only for exactly 1, enum helpers map values to properties and
 * throw for unmapped ones, and achievement keys are built by appending an id.
 */
namespace UserInterface
{
    /// <summary>
    /// Localized string holders.
    /// </summary>
    public static class GameLocalization
    {
        /// <summary>
        /// Strings shared across screens. Common.Gifts forwards to Common.Currency and to
        /// Garage.Mechanic, so changing a key in either of those also changes the matching gift
        /// label.
        /// </summary>
        internal static class Common
        {
            /// <summary>
            /// Button captions. Each getter looks up its key on every read, so text copied into a
            /// field or a label will not follow a later language change unless the property is read
            /// again.
            /// </summary>
            internal static class Buttons
            {
                public static string Accept
                {
                    get { return Localization.Localize("BTN_ACCEPT"); }
                }

                /// <summary>
                /// This key carries a store prefix rather than the BTN_ prefix of its neighbours,
                /// so searching the key tables by prefix alone will not find it.
                /// </summary>
                public static string Free
                {
                    get { return Localization.Localize("ST_BTN_GETFORFREE"); }
                }

                public static string NotAvailable
                {
                    get { return Localization.Localize("BTN_NOT_AVAILABLE"); }
                }

                public static string Unlock
                {
                    get { return Localization.Localize("BTN_UNLOCK"); }
                }

                /// <summary>
                /// This is a different key from Game.Tutorial.Skip, so the two skip captions can
                /// differ in a given language.
                /// </summary>
                public static string Skip
                {
                    get { return Localization.Localize("BTN_SKIP"); }
                }
            }

            /// <summary>
            /// Currency words come both as fixed singular and plural properties and as count-driven
            /// helpers that choose between the same two keys.
            /// </summary>
            internal static class Currency
            {
                public static string Coin
                {
                    get { return Localization.Localize("COM_COIN"); }
                }

                public static string Coins
                {
                    get { return Localization.Localize("COM_COINS"); }
                }

                public static string Star
                {
                    get { return Localization.Localize("COM_STAR"); }
                }

                public static string Stars
                {
                    get { return Localization.Localize("COM_STARS"); }
                }

                /// <summary>
                /// Only a count of exactly 1 selects the singular key; 0, negative numbers and
                /// every count above 1 take the plural. For example, GetCoin(0) and GetCoin(5) both
                /// look up COM_COINS. The count itself never reaches the returned text, because
                /// only the key is passed on, so callers add the number themselves.
                /// </summary>
                public static string GetCoin(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_COIN" : "COM_COINS");
                }

                /// <summary>
                /// Uses the same exact-1 rule as GetCoin, applied to the star keys: GetStar(1)
                /// looks up COM_STAR and GetStar(3) looks up COM_STARS.
                /// </summary>
                public static string GetStar(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_STAR" : "COM_STARS");
                }
            }

            /// <summary>
            /// Miscellaneous shared labels: store bonus, free cost, ownership, purchase failure and
            /// restart texts, a like confirmation and a day word.
            /// </summary>
            internal static class Labels
            {
                public static string StoreBonus
                {
                    get { return Localization.Localize("ST_BONUS"); }
                }

                public static string CostFree
                {
                    get { return Localization.Localize("COM_COST_FREE"); }
                }

                public static string AlreadyOwned
                {
                    get { return Localization.Localize("COM_ALREADY_OWNED"); }
                }

                public static string AppPurchaseFailed
                {
                    get { return Localization.Localize("ST_IAP_FAILED"); }
                }

                public static string AppPurchaseRestart
                {
                    get { return Localization.Localize("ST_IAP_RESTART"); }
                }

                public static string FacebookLiked
                {
                    get { return Localization.Localize("FB_LIKE_MSG"); }
                }

                /// <summary>
                /// Uses the same exact-1 rule: GetDay(1) looks up COM_DAY and GetDay(7) looks up
                /// COM_DAYS. These keys are separate from the "ago" and "row" day helpers in
                /// Game.ValetParking.
                /// </summary>
                public static string GetDay(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_DAY" : "COM_DAYS");
                }
            }

            /// <summary>
            /// Gift labels. Several entries forward to another member instead of naming their own
            /// key, so they always show the same text as the member they forward to.
            /// </summary>
            internal static class Gifts
            {
                public static string Message
                {
                    get { return Localization.Localize("GIFT_MSG"); }
                }

                /// <summary>
                /// Forwards to Currency.Stars, which is always the plural key no matter how many
                /// stars are meant; Currency.GetStar gives the count-aware word.
                /// </summary>
                public static string Stars
                {
                    get { return Common.Currency.Stars; }
                }

                public static string Coins
                {
                    get { return Common.Currency.Coins; }
                }

                public static string Flashback
                {
                    get { return Localization.Localize("WIN_END_FAIL_FB"); }
                }

                /// <summary>
                /// Forwards to the mechanic's free-refuel string, so the gift label and the
                /// mechanic label stay identical; Repair below does the same with the free-repair
                /// string.
                /// </summary>
                public static string Refuel
                {
                    get { return Garage.Mechanic.RefuelFree; }
                }

                public static string Repair
                {
                    get { return Garage.Mechanic.RepairFree; }
                }

                public static string SkipLevel
                {
                    get { return Localization.Localize("WIN_END_FAIL_SKIP"); }
                }

                public static string Repaint
                {
                    get { return Localization.Localize("GIFT_CUS_REP"); }
                }

                public static string Rims
                {
                    get { return Localization.Localize("GIFT_CUS_RIM"); }
                }

                public static string Upgrade
                {
                    get { return Localization.Localize("GIFT_UP"); }
                }

                /// <summary>
                /// Forwards to the mechanic's unlimited title, not to its subtitle or its
                /// free-minutes text.
                /// </summary>
                public static string Unlimited
                {
                    get { return Garage.Mechanic.UnlimitedTitle; }
                }
            }
        }

        /// <summary>
        /// Game-play strings: labels, mode and stage names, per-mode texts, result titles, tutorial
        /// messages, notifications and social panel texts.
        /// </summary>
        internal static class Game
        {
            internal static class Labels
            {
                public static string GameLevel
                {
                    get { return Localization.Localize("TOOL_GAME_LEVEL"); }
                }

                public static string ModeReq
                {
                    get { return Localization.Localize("PST_MODE_REQ"); }
                }

                public static string Stage2Req
                {
                    get { return Localization.Localize("PST_STAGE2_REQ"); }
                }

                public static string TooSlow
                {
                    get { return Localization.Localize("TOOL_TOO_SLOW"); }
                }

                public static string UnlimitedFR
                {
                    get { return Localization.Localize("TOOL_UFR_UNLIMITED"); }
                }

                /// <summary>
                /// This property and the following loading labels share the COM_LOAD_ key prefix
                /// even though they are grouped with the game labels.
                /// </summary>
                public static string ConnectingServer
                {
                    get { return Localization.Localize("COM_LOAD_CON_SERVER"); }
                }

                public static string Initializing
                {
                    get { return Localization.Localize("COM_LOAD_INITIALIZING"); }
                }

                public static string BackToMenu
                {
                    get { return Localization.Localize("COM_LOAD_BACKTOMENU"); }
                }

                public static string LoadingCar
                {
                    get { return Localization.Localize("COM_LOAD_CAR"); }
                }

                public static string InitializingParking
                {
                    get { return Localization.Localize("COM_LOAD_PARKING"); }
                }
            }

            /// <summary>
            /// Mode names are readable directly or through GetGameModeName, which returns these
            /// same properties.
            /// </summary>
            internal static class GameModes
            {
                public static string TimeAttack
                {
                    get { return Localization.Localize("COM_GM_TA"); }
                }

                public static string FreeRide
                {
                    get { return Localization.Localize("COM_GM_FR"); }
                }

                public static string LostInAction
                {
                    get { return Localization.Localize("COM_GM_LIA"); }
                }

                public static string ValetParking
                {
                    get { return Localization.Localize("COM_GM_VP"); }
                }

                /// <summary>
                /// Maps each of the four handled GameModeType values to its name property. Any
                /// other value throws ArgumentOutOfRangeException naming the "type" parameter; that
                /// includes an enum member with no case here or an integer cast to the enum. Adding
                /// a mode therefore needs both a new case and a new property.
                /// </summary>
                public static string GetGameModeName(Management.AppRunner.GameModeType type)
                {
                    switch (type)
                    {
                        case Management.AppRunner.GameModeType.TimeAttack:
                            return TimeAttack;
                        case Management.AppRunner.GameModeType.FreeRide:
                            return FreeRide;
                        case Management.AppRunner.GameModeType.LostInAction:
                            return LostInAction;
                        case Management.AppRunner.GameModeType.ValetParking:
                            return ValetParking;
                        default:
                            throw new System.ArgumentOutOfRangeException("type");
                    }
                }
            }

            /// <summary>
            /// Stage names. The maze key uses a MAZE prefix while three other stages use numbered
            /// STAGE keys, so a key cannot be derived from a stage's position.
            /// </summary>
            internal static class Stages
            {
                public static string SimpleParking
                {
                    get { return Localization.Localize("COM_ST_STAGE1"); }
                }

                public static string Supermarket
                {
                    get { return Localization.Localize("COM_ST_STAGE2"); }
                }

                public static string NewbiesArea
                {
                    get { return Localization.Localize("COM_ST_STAGE3"); }
                }

                public static string AmazingMaze
                {
                    get { return Localization.Localize("COM_ST_MAZE1"); }
                }

                public static string Tutorial
                {
                    get { return Localization.Localize("COM_ST_TUT"); }
                }

                /// <summary>
                /// Works like GetGameModeName over the five handled StageType values. The order of
                /// the cases does not matter, since each value is matched only once, and any
                /// unhandled value throws ArgumentOutOfRangeException.
                /// </summary>
                public static string GetStageName(Management.AppRunner.StageType type)
                {
                    switch (type)
                    {
                        case Management.AppRunner.StageType.NewbiesArea:
                            return NewbiesArea;
                        case Management.AppRunner.StageType.SimpleParking:
                            return SimpleParking;
                        case Management.AppRunner.StageType.Supermarket:
                            return Supermarket;
                        case Management.AppRunner.StageType.AmazingMaze:
                            return AmazingMaze;
                        case Management.AppRunner.StageType.Tutorial:
                            return Tutorial;
                        default:
                            throw new System.ArgumentOutOfRangeException("type");
                    }
                }

                /// <summary>
                /// A null or empty code falls back to the SL_DESCR key; any other value is passed
                /// through unchanged as the key itself. For example, "" looks up SL_DESCR while "X"
                /// looks up X, so callers must supply a complete key.
                /// </summary>
                public static string GetLevelDescription(string code)
                {
                    return Localization.Localize(string.IsNullOrEmpty(code) ? "SL_DESCR" : code);
                }
            }

            /// <summary>
            /// Time-since and run-of-days texts. The fixed properties and the Get helpers reach the
            /// same keys; the helpers only choose between singular and plural.
            /// </summary>
            internal static class ValetParking
            {
                public static string NotAvailableShort
                {
                    get { return Localization.Localize("COM_NA_SHORT"); }
                }

                public static string HourAgo
                {
                    get { return Localization.Localize("COM_HOUR_AGO"); }
                }

                public static string HoursAgo
                {
                    get { return Localization.Localize("COM_HOURS_AGO"); }
                }

                public static string DayAgo
                {
                    get { return Localization.Localize("COM_DAY_AGO"); }
                }

                public static string DaysAgo
                {
                    get { return Localization.Localize("COM_DAYS_AGO"); }
                }

                public static string DayRow
                {
                    get { return Localization.Localize("COM_DAY_ROW"); }
                }

                public static string DaysRow
                {
                    get { return Localization.Localize("COM_DAYS_ROW"); }
                }

                /// <summary>
                /// Exactly 1 gives COM_HOUR_AGO; 0, 2 or any other count gives COM_HOURS_AGO. This
                /// method does not insert the number.
                /// </summary>
                public static string GetHourAgo(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_HOUR_AGO" : "COM_HOURS_AGO");
                }

                /// <summary>
                /// Uses the same exact-1 rule on the day-ago keys: GetDayAgo(1) looks up
                /// COM_DAY_AGO and GetDayAgo(3) looks up COM_DAYS_AGO.
                /// </summary>
                public static string GetDayAgo(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_DAY_AGO" : "COM_DAYS_AGO");
                }

                /// <summary>
                /// Uses the same rule for the run-of-days keys, so a run of zero days reads as
                /// plural.
                /// </summary>
                public static string GetDayRow(int count)
                {
                    return Localization.Localize(count == 1 ? "COM_DAY_ROW" : "COM_DAYS_ROW");
                }
            }

            /// <summary>
            /// Restriction texts in pairs, one pair each for gears, braking and direction. The
            /// allow key of each pair ends in _A and the disallow key ends in _D.
            /// </summary>
            internal static class TimeAttack
            {
                public static string RestrGearsAllow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_GEARS_A"); }
                }

                public static string RestrGearsDisallow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_GEARS_D"); }
                }

                public static string RestrBrakesAllow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_BRAKING_A"); }
                }

                public static string RestrBrakesDisallow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_BRAKING_D"); }
                }

                public static string RestrDirAllow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_DIR_A"); }
                }

                public static string RestrDirDisallow
                {
                    get { return Localization.Localize("WIN_TA_RESTR_DIR_D"); }
                }
            }

            /// <summary>
            /// Result window titles. Each outcome has its own key rather than sharing one title.
            /// </summary>
            internal static class Finish
            {
                public static string TitlePaycheck
                {
                    get { return Localization.Localize("WIN_END_TITLE_PAYCHECK"); }
                }

                public static string TitleSuccess
                {
                    get { return Localization.Localize("WIN_END_TITLE_SUCCESS"); }
                }

                public static string TitleTooSlow
                {
                    get { return Localization.Localize("WIN_END_TITLE_TOOSLOW"); }
                }

                public static string TitleCrashed
                {
                    get { return Localization.Localize("WIN_END_TITLE_CRASHED"); }
                }

                public static string RewardWr
                {
                    get { return Localization.Localize("WIN_END_REW_WR"); }
                }
            }

            /// <summary>
            /// Tutorial messages. The five success texts are separate properties with no indexed
            /// accessor, so a sixth one needs both a new property and a new key.
            /// </summary>
            internal static class Tutorial
            {
                public static string Success1
                {
                    get { return Localization.Localize("TUT_SUC1"); }
                }

                public static string Success2
                {
                    get { return Localization.Localize("TUT_SUC2"); }
                }

                public static string Success3
                {
                    get { return Localization.Localize("TUT_SUC3"); }
                }

                public static string Success4
                {
                    get { return Localization.Localize("TUT_SUC4"); }
                }

                public static string Success5
                {
                    get { return Localization.Localize("TUT_SUC5"); }
                }

                /// <summary>
                /// Inside Tutorial, the simple name Finish resolves to this property and not to the
                /// sibling Game.Finish class, so code in this class must qualify that class to
                /// reach it.
                /// </summary>
                public static string Finish
                {
                    get { return Localization.Localize("TUT_FINISH"); }
                }

                public static string Slow
                {
                    get { return Localization.Localize("TUT_SLOW"); }
                }

                /// <summary>
                /// Uses TUT_SKIP, which is a different key from the one behind Common.Buttons.Skip.
                /// </summary>
                public static string Skip
                {
                    get { return Localization.Localize("TUT_SKIP"); }
                }

                public static string Fail
                {
                    get { return Localization.Localize("TUT_FAIL"); }
                }
            }

            /// <summary>
            /// Title and subtitle pairs for two notifications. The property names are used exactly
            /// as written, so renaming one means changing every reference to it.
            /// </summary>
            internal static class Notifications
            {
                public static string VP_Title
                {
                    get { return Localization.Localize("NOTIFY_VP_TITLE"); }
                }

                public static string VP_Subitle
                {
                    get { return Localization.Localize("NOTIFY_VP_SUBTITLE"); }
                }

                public static string Mechanic_Title
                {
                    get { return Localization.Localize("NOTIFY_MECH_TITLE"); }
                }

                public static string Mechanic_Subitle
                {
                    get { return Localization.Localize("NOTIFY_MECH_SUBTITLE"); }
                }
            }

            /// <summary>
            /// Social panel texts: a welcome line, two reward lines and the title and message of an
            /// invitation.
            /// </summary>
            internal static class Facebook
            {
                public static string Welcome
                {
                    get { return Localization.Localize("FB_PANEL_WELCOME"); }
                }

                public static string LoginReward
                {
                    get { return Localization.Localize("FB_PANEL_LOGIN_REWARD"); }
                }

                public static string InviteReward
                {
                    get { return Localization.Localize("FB_PANEL_INVITE_REWARD"); }
                }

                public static string InvitationTitle
                {
                    get { return Localization.Localize("FB_INV_TITLE"); }
                }

                public static string InvitationMessage
                {
                    get { return Localization.Localize("FB_INV_MESSAGE"); }
                }
            }
        }

        /// <summary>
        /// Holds a single description string; no other stage picker text is looked up here.
        /// </summary>
        internal static class StagePicker
        {
            public static string NormalDescription
            {
                get { return Localization.Localize("PST_DIF_NRM_DESCR"); }
            }
        }

        /// <summary>
        /// Garage strings. LowLevel sits directly on Garage; the rest are in Upgrades, Mechanic and
        /// CarPicker.
        /// </summary>
        internal static class Garage
        {
            public static string LowLevel
            {
                get { return Localization.Localize("UPG_LOW_LEVEL"); }
            }

            /// <summary>
            /// Each upgradable stat has a title key with the UPG_TILE_ prefix and a description key
            /// with the UPG_DESC_ prefix, so adding a stat means adding both. CarPoints uses a
            /// STAT_ key instead.
            /// </summary>
            internal static class Upgrades
            {
                public static string UpgradeNoun
                {
                    get { return Localization.Localize("UPG_UPGRADE_NOUN"); }
                }

                public static string BtnUpgrade
                {
                    get { return Localization.Localize("UPG_BTN_UPGRADE"); }
                }

                public static string Maxed
                {
                    get { return Localization.Localize("UPG_MAXED"); }
                }

                public static string CarPoints
                {
                    get { return Localization.Localize("STAT_CAR_POINTS"); }
                }

                public static string SpeedTitle
                {
                    get { return Localization.Localize("UPG_TILE_SPEED"); }
                }

                public static string AccelerationTitle
                {
                    get { return Localization.Localize("UPG_TILE_ACCEL"); }
                }

                public static string BrakesTitle
                {
                    get { return Localization.Localize("UPG_TILE_BRAKES"); }
                }

                public static string TurningTitle
                {
                    get { return Localization.Localize("UPG_TILE_TURNING"); }
                }

                public static string FuelTitle
                {
                    get { return Localization.Localize("UPG_TILE_FUEL"); }
                }

                public static string DamageTitle
                {
                    get { return Localization.Localize("UPG_TILE_DAMAGE"); }
                }

                public static string SpeedDescr
                {
                    get { return Localization.Localize("UPG_DESC_SPEED"); }
                }

                public static string AccelerationDescr
                {
                    get { return Localization.Localize("UPG_DESC_ACCEL"); }
                }

                public static string BrakesDescr
                {
                    get { return Localization.Localize("UPG_DESC_BRAKES"); }
                }

                public static string TurningDescr
                {
                    get { return Localization.Localize("UPG_DESC_TURNING"); }
                }

                public static string FuelDescr
                {
                    get { return Localization.Localize("UPG_DESC_FUEL"); }
                }

                public static string DamageDescr
                {
                    get { return Localization.Localize("UPG_DESC_DAMAGE"); }
                }
            }

            /// <summary>
            /// Mechanic strings. RefuelFree, RepairFree and UnlimitedTitle are also read through
            /// Common.Gifts, so changing their keys changes those gift labels too.
            /// </summary>
            internal static class Mechanic
            {
                public static string UnlimitedTitle
                {
                    get { return Localization.Localize("MECH_UFR_TITLE"); }
                }

                public static string UnlimitedSubtitle
                {
                    get { return Localization.Localize("MECH_UFR_SUBTITLE"); }
                }

                public static string UnlimitedFreeMinutes
                {
                    get { return Localization.Localize("MECH_UFR_FREE"); }
                }

                public static string TryAgainLater
                {
                    get { return Localization.Localize("MECH_LATER"); }
                }

                public static string RefuelAuto
                {
                    get { return Localization.Localize("MECH_REF_AUTO"); }
                }

                public static string RefuelFree
                {
                    get { return Localization.Localize("MECH_REF_FREE"); }
                }

                public static string Refuel
                {
                    get { return Localization.Localize("MECH_REF"); }
                }

                public static string RepairAuto
                {
                    get { return Localization.Localize("MECH_REP_AUTO"); }
                }

                public static string RepairFree
                {
                    get { return Localization.Localize("MECH_REP_FREE"); }
                }

                public static string Repair
                {
                    get { return Localization.Localize("MECH_REP"); }
                }

                public static string ReminderMessage
                {
                    get { return Localization.Localize("MECH_WIN_MESSAGE"); }
                }

                public static string ItNeedsToBeRefueled
                {
                    get { return Localization.Localize("MECH_WIN_NEED_REF"); }
                }

                public static string ItNeedsToBeRepaired
                {
                    get { return Localization.Localize("MECH_WIN_NEED_REP"); }
                }

                /// <summary>
                /// A separate key covers needing both refuel and repair, so this text does not come
                /// from joining the two single texts above.
                /// </summary>
                public static string ItNeedsToBeRefRep
                {
                    get { return Localization.Localize("MECH_WIN_NEED_REF_REP"); }
                }
            }

            /// <summary>
            /// Holds a single price label; no amount is passed into this lookup.
            /// </summary>
            internal static class CarPicker
            {
                public static string PriceOff
                {
                    get { return Localization.Localize("CAR_OFF"); }
                }
            }
        }

        /// <summary>
        /// Achievement keys are built from a numeric id instead of being listed one by one.
        /// </summary>
        internal static class Achievements
        {
            /// <summary>
            /// Builds the key by appending the decimal id to ACHI_TITLE_ID; for example, id 12
            /// gives ACHI_TITLE_ID12. The id is not range-checked, so an id with no matching entry
            /// is still passed on to Localization.Localize.
            /// </summary>
            public static string GetTitle(int id)
            {
                return Localization.Localize("ACHI_TITLE_ID" + id);
            }

            /// <summary>
            /// Uses the same scheme with the ACHI_DESCR_ID prefix, so the title and description of
            /// one id stay paired by number.
            /// </summary>
            public static string GetDescription(int id)
            {
                return Localization.Localize("ACHI_DESCR_ID" + id);
            }
        }

        /// <summary>
        /// Settings window texts: a title and labels for the control options.
        /// </summary>
        internal static class Settings
        {
            public static string Title
            {
                get { return Localization.Localize("SET_TITLE"); }
            }

            public static string AccelInv
            {
                get { return Localization.Localize("SET_ACCEL_INV"); }
            }

            public static string AccelPress
            {
                get { return Localization.Localize("SET_ACCEL_PRESS"); }
            }

            public static string Expert
            {
                get { return Localization.Localize("SET_EXPERT"); }
            }

            public static string ControlsInv
            {
                get { return Localization.Localize("SET_CONTROLS_INV"); }
            }
        }

        /// <summary>
        /// Level-up texts. Feat holds the individual feature lines, with count helpers for cars and
        /// upgrades.
        /// </summary>
        internal static class LevelUp
        {
            public static string GiftsRemain
            {
                get { return Localization.Localize("LVLUP_GIFTS_REM"); }
            }

            public static string Title
            {
                get { return Localization.Localize("LVLUP_INFO_TITLE"); }
            }

            public static string Message
            {
                get { return Localization.Localize("LVLUP_INFO_MSG"); }
            }

            public static string Features
            {
                get { return Localization.Localize("LVLUP_INFO_FEATURES"); }
            }

            /// <summary>
            /// Feature lines. The rim entries are separate properties, one per suffix letter,
            /// rather than one lookup that takes a parameter.
            /// </summary>
            internal static class Feat
            {
                public static string GameMode
                {
                    get { return Localization.Localize("LVLUP_FEAT_GAMEMODE"); }
                }

                public static string Painting
                {
                    get { return Localization.Localize("LVLUP_FEAT_PAINTING"); }
                }

                public static string RimsS
                {
                    get { return Localization.Localize("LVLUP_FEAT_RIMS_S"); }
                }

                public static string RimsB
                {
                    get { return Localization.Localize("LVLUP_FEAT_RIMS_B"); }
                }

                public static string RimsC
                {
                    get { return Localization.Localize("LVLUP_FEAT_RIMS_C"); }
                }

                public static string RimsG
                {
                    get { return Localization.Localize("LVLUP_FEAT_RIMS_G"); }
                }

                public static string None
                {
                    get { return Localization.Localize("LVLUP_FEAT_NONE"); }
                }

                /// <summary>
                /// Exactly 1 gives LVLUP_FEAT_CAR; any other count, 0 included, gives
                /// LVLUP_FEAT_CARS.
                /// </summary>
                public static string GetNewCar(int count)
                {
                    return Localization.Localize(count == 1 ? "LVLUP_FEAT_CAR" : "LVLUP_FEAT_CARS");
                }

                /// <summary>
                /// Uses the same rule: GetUpgrade(1) looks up LVLUP_FEAT_UPGRADE and GetUpgrade(4)
                /// looks up LVLUP_FEAT_UPGRADES.
                /// </summary>
                public static string GetUpgrade(int count)
                {
                    return Localization.Localize(count == 1 ? "LVLUP_FEAT_UPGRADE" : "LVLUP_FEAT_UPGRADES");
                }
            }
        }
    }
}
