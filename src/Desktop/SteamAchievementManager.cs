/*
 * Unlocks and shows Steam achievements through the Steamworks client that the desktop TheGame
 * holds. Callers pass an index, which is mapped to an achievement ID. When the game is another
 * type or the client is null, both calls do nothing.
 */
using Microsoft.Xna.Framework;
using Facepunch.Steamworks;

namespace EMMA.Desktop
{
    class SteamAchievementManager : IAchievementManager
    {
        /// <summary>
        /// The position in this array is the index that callers pass: 0 maps to the first ID and 18
        /// to the last.
        /// </summary>
        string[] achievementIDs = new[]
        {
            "NEW_ACHIEVEMENT_1_1",
            "NEW_ACHIEVEMENT_1_2",
            "NEW_ACHIEVEMENT_1_3",
            "NEW_ACHIEVEMENT_1_4",
            "NEW_ACHIEVEMENT_1_5",
            "NEW_ACHIEVEMENT_1_6",
            "NEW_ACHIEVEMENT_1_7",
            "NEW_ACHIEVEMENT_1_8",
            "NEW_ACHIEVEMENT_1_9",
            "NEW_ACHIEVEMENT_1_10",
            "NEW_ACHIEVEMENT_1_11",
            "NEW_ACHIEVEMENT_1_12",
            "NEW_ACHIEVEMENT_1_13",
            "NEW_ACHIEVEMENT_1_14",
            "NEW_ACHIEVEMENT_1_15",
            "NEW_ACHIEVEMENT_1_16",
            "NEW_ACHIEVEMENT_1_17",
            "NEW_ACHIEVEMENT_1_18",
            "NEW_ACHIEVEMENT_1_19"
        };

        public void UnlockAchievement(Game game, int idx)
        {
            // Indexes at or past the array's length are ignored.
            if (idx >= achievementIDs.Length)
                return;

            var theGame = game as TheGame;
            if (theGame == null)
                return;

            theGame.Steam?.Achievements.Trigger(achievementIDs[idx], true);
        }

        public void ShowAchievements(Game game)
        {
            var theGame = game as TheGame;
            if (theGame == null)
                return;

            // Opens the Steam overlay's achievement page for the signed-in user's SteamId.
            theGame.Steam?.Overlay.OpenAchievements(theGame.Steam.SteamId);
        }
    }
}
