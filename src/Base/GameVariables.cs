namespace Base
{
    /// <summary>
    /// Values shared by the whole game. AppRunner.Awake fills Market, PlayerAccounts, SecretKey,
    /// SecretIv and ServerUrl (the last three from its inspector fields); the start program sets
    /// ProfileFolder.
    /// </summary>
    public static class GameVariables
    {
        /// <summary>
        /// The store the build is published in; it picks the ad ids and store-only features.
        /// </summary>
        public enum MarketType
        {
            GooglePlay,
            Amazon,
            AppStore
        }

        public static MarketType Market = MarketType.GooglePlay;

        /// <summary>
        /// Folder of the profile files (options.pref, player.pref, plates.png, ad marks), ending
        /// with "/profile/": ProfileManager moves a profile of another account aside by replacing
        /// that part with "/profile1/", "/profile2/" and so on. Files are named by appending to it.
        /// </summary>
        public static string ProfileFolder;

        /// <summary>
        /// Key and IV strings of the game server protocol (see Utils.Encryption).
        /// </summary>
        public static string SecretKey = string.Empty;

        public static string SecretIv = string.Empty;

        public static string ServerUrl = string.Empty;

        /// <summary>
        /// The device's accounts (e-mails); the profile belongs to the one whose MD5 is its
        /// AccountKey.
        /// </summary>
        public static string[] PlayerAccounts = new string[0];
    }
}
