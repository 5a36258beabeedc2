// Stand-in for the Google Play Games plug-in: it signs in a local player at once and keeps saved
// games as files in a folder under persistentDataPath ("cloud"). Achievement and leaderboard UIs
// are only logged.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform s_instance;
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance => s_instance ??= new PlayGamesPlatform();
        /// <summary>
        /// The configuration is ignored, so saved games work even when it did not enable them.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => s_instance = new PlayGamesPlatform();
        public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }

        readonly LocalPlayer m_user = new LocalPlayer();
        public ILocalUser localUser => m_user;
        public ISavedGameClient SavedGame { get; } = new FolderSavedGameClient();
        public void ShowAchievementsUI() => Debug.Log("Play Games: achievements UI");
        public void ShowLeaderboardUI() => Debug.Log("Play Games: leaderboards UI");

        class LocalPlayer : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string userName => "Local Player";
            public string id => "local";
            public void Authenticate(Action<bool> callback) => Authenticate((ok, msg) => callback(ok));
            public void Authenticate(Action<bool, string> callback) { authenticated = true; callback?.Invoke(true, ""); }
        }
    }

    /// <summary>Saved games as files named after the save, in persistentDataPath/cloud.</summary>
    class FolderSavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public bool IsOpen => true;
            public string Description => Filename;
        }
        static string PathOf(string name)
        {
            string dir = Path.Combine(Application.persistentDataPath, "cloud");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
        /// <summary>
        /// source and resolutionStrategy are ignored, and the callback always reports Success,
        /// deferred through Engine.After.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            => Engine.After(0.1f, () => callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename }));
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            string file = PathOf(((Metadata)metadata).Filename);
            // A save that was never written reads as an empty array, still with Success. The file
            // is read at once and only the callback is deferred.
            byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            Engine.After(0.1f, () => completedCallback(SavedGameRequestStatus.Success, data));
        }
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            File.WriteAllBytes(PathOf(((Metadata)metadata).Filename), updatedBinaryData ?? new byte[0]);
            Engine.After(0.1f, () => callback(SavedGameRequestStatus.Success, metadata));
        }
        /// <summary>
        /// The callback is never invoked, unlike the plug-in, which answers when its UI closes, so
        /// code waiting on a selection never goes on.
        /// </summary>
        public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
            => Debug.Log("Play Games: saved games UI '" + uiTitle + "'");
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
    public struct PlayGamesClientConfiguration
    {
        public bool EnableSavedGames { get; private set; }
        public class Builder
        {
            bool m_saved;
            public Builder EnableSavedGames() { m_saved = true; return this; }
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { EnableSavedGames = m_saved };
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }
    public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }
    public enum SelectUIStatus { SavedGameSelected = 1, UserClosedUI = 2, InternalError = -1, TimeoutError = -2, AuthenticationError = -3, BadInputError = -4 }
    public interface ISavedGameMetadata { bool IsOpen { get; } string Filename { get; } string Description { get; } }
    public struct SavedGameMetadataUpdate
    {
        public struct Builder { public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate(); }
    }
    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }
}
