/*
 * Holds compile-time constants shared by the game: name strings for the standard and collector's
 * editions, edition tags, version and language marker strings, the default 1280 by 720 window
 * size, a per-pile balance value, and volume bounds from -80 to 10.
 */
namespace Game.Services {
    public class ConstantManager {
        public const string ExeName = "ui.exename";
        public const string ExeNameCE = "ui.exename_CE";

        public const string Name = "Viking Brothers 3";
        public const string NameCE = "Viking Brothers 3 Collector's Edition";

        public const string GameName = "VikingBrothers3";
        public const string GameNameCE = "VikingBrothers3_CE";

        public const string SE = "SE";
        public const string CE = "CE";

        public const string VersionSE = "; VERSION_SE";

        public const string LANGUAGE_RU = "; LANGUAGE_RU";
        public const string LANGUAGE_DE = "; LANGUAGE_DE";
        public const string LANGUAGE_EN = "; LANGUAGE_EN";

        public const int DefaultWindowWidth = 1280;
        public const int DefaultWindowHeight = 720;

        public const int BalanceMaxResInPile = 10;

        public const int MinVolume = -80;
        public const int MaxVolume = 10;
    }
}
