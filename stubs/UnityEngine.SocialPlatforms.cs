// Stand-in for Social and UnityEngine.SocialPlatforms: the active platform (Google Play Games' stand-in
// once activated) signs in a local player; the achievement and leaderboard UIs are only logged.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active?.localUser;
        public static void ShowAchievementsUI() => Active?.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active?.ShowLeaderboardUI();
    }
}
