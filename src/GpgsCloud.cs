/*
 * Queues named save-game writes and reads to Google Play Games saved games and runs one request at
 * a time through a chain of asynchronous callbacks. Save and Load add to a list and start work
 * only when nothing is in flight. Each finished request removes the head of its list and starts
 * the next, so index 0 is always the request in progress. Saves are refused while loads are
 * running, and loads while saves are. Callers poll Working and m_isSuccess to learn when a queue
 * has finished.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Pairs a save slot name with the bytes to write to it.
/// </summary>
public struct _CloudSaveData
{
    public string saveName;
    public byte[] saveData;
    public _CloudSaveData(string _name, byte[] _data)
    {
        this.saveName = _name;
        this.saveData = _data;
    }
}

/// <summary>
/// Pairs a slot name with the action that receives the bytes read from that slot.
/// </summary>
public struct _CloudLoadData
{
    public string savedName;
    public UnityAction<byte[]> callback;
    public _CloudLoadData(string _name, UnityAction<byte[]> _callback)
    {
        this.savedName = _name;
        this.callback = _callback;
    }
}


public class GpgsCloud
{
    public enum EWork
    {
        eNone = 0,
        eSave,
        eLoad
    }
    /// <summary>
    /// Created lazily by instance(), although the public constructor still allows other instances.
    /// </summary>
    static GpgsCloud s_instance = null;

    /// <summary>
    /// True from the first open until its queue empties or an open fails, and decides whether Save
    /// and Load start work or only enqueue.
    /// </summary>
    bool m_working = false;
    /// <summary>
    /// Names the queue that is running, so the other kind of request can be refused.
    /// </summary>
    EWork m_work = EWork.eNone;
    
    /// <summary>
    /// Set false as each request starts and true only when a queue drains, so it stays false after
    /// a failed open.
    /// </summary>
    public bool m_isSuccess = false;
    /// <summary>
    /// Set before the authentication check, so a call refused because the user is not signed in
    /// still updates it.
    /// </summary>
    public EWork m_prevWork = EWork.eNone;

    static Action<SelectUIStatus, ISavedGameMetadata> s_selectUICallback;

    List<_CloudSaveData> m_listSaveData = new List<_CloudSaveData>();
    List<_CloudLoadData> m_listLoadData = new List<_CloudLoadData>();

    public GpgsCloud()
    {
    }
    public static GpgsCloud instance()
    {
        if (s_instance == null)
        {
            s_instance = new GpgsCloud();
        }
        return s_instance;
    }

    public bool Authenticated
    {
        get
        {
            return Social.Active.localUser.authenticated;
        }
    }
    public bool Working
    {
        get
        {
            return m_working;
        }
    }
    
    /// <summary>
    /// Returns true when the data is queued or merged into a queued entry, and false while loads
    /// run or when the user is not signed in.
    /// </summary>
    public bool Save(ref _CloudSaveData _data)
    {
        if(m_work == EWork.eLoad)
        {
            return false;
        }

        m_prevWork = EWork.eSave;
        if ( Authenticated == true)
        {
            // Starts at 1 because, while working, index 0 is the entry already being written, so a
            // new save for that slot is appended and written again after it.
            for ( int i = 1; i < m_listSaveData.Count; ++i)
            {
                if (m_listSaveData[i].saveName == _data.saveName )
                {
                    m_listSaveData[i] = _data;
                    return true;
                }
            }
            m_listSaveData.Add(_data);
            // Only a call that finds nothing running starts the chain, and OnSavedGameData reaches
            // later entries.
            if (m_working == true)
            {
                return true;
            }
            SaveToCloud();
            return true;
        }
        Debug.Log("Not authenticated!");
        return false;
    }
    
    /// <summary>
    /// Always opens the head of the queue, with automatic conflict resolution keeping the copy with
    /// the longest play time.
    /// </summary>
    void SaveToCloud()
    {
        Debug.Log("Saving progress to the cloud... filename: " + m_listSaveData[0].saveName);
        m_working = true;
        m_isSuccess = false;
        m_work = EWork.eSave;
        ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
            m_listSaveData[0].saveName,
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime,
            OnSaveGameData);
    }
    
    void OnSaveGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // The builder sets no metadata fields, so the commit carries only the new data bytes.
            var updatedMetadata
                = new SavedGameMetadataUpdate
                .Builder();

            var updatedMetadataToCommit = updatedMetadata.Build();
            ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(
                game,
                updatedMetadataToCommit,
                m_listSaveData[0].saveData,
                OnSavedGameData);
        }
        else
        {
            Debug.LogWarning("Error opening game: " + status);
            // A failed open drops every queued save, not only the head, so callers must submit
            // them again.
            m_listSaveData.Clear();
            m_work = EWork.eNone;
            m_isSuccess = false;
            m_working = false;
        }
    }

    void OnSavedGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("Game " + game.Description + " written");
        }
        else
        {
            Debug.LogWarning("Error saving game: " + status);
        }
        // The head is removed whether or not the write succeeded, so one failed write does not
        // stop later entries.
        m_listSaveData.RemoveAt(0);

        if (m_listSaveData.Count > 0 )
        {
            SaveToCloud();
        }
        else
        {
            m_isSuccess = true;
            m_working = false;
            m_work = EWork.eNone;
        }
    }

    /// <summary>
    /// Works like Save, but requests for the same name are not merged, so each one queues its own
    /// read and callback.
    /// </summary>
    public bool Load(string _savedName, UnityAction<byte[]> unityAction)
    {
        if(m_work == EWork.eSave)
        {
            return false;
        }
        m_prevWork = EWork.eLoad;
        if (Authenticated == true)
        {
            _CloudLoadData data;
            data.savedName = _savedName;
            data.callback = unityAction;

            m_listLoadData.Add(data);
            if ( m_working == true)
            {
                return true;
            }

            LoadFromCloud();
            return true;
        }
        Debug.Log("Not authenticated!");

        return false;
    }

    void LoadFromCloud()
    {
        Debug.Log("Loading game progress from the cloud.");
        m_working = true;
        m_isSuccess = false;
        m_work = EWork.eLoad;

        ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(
            m_listLoadData[0].savedName,
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime,
            OnLoadGameData);
    }

    void OnLoadGameData(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, SavedGameLoaded);
        }
        else
        {
            Debug.LogWarning("Error opening game: " + status);
            // A failed open drops every queued load, and none of their callbacks run.
            m_listLoadData.Clear();

            m_work = EWork.eNone;   
            m_isSuccess = false;
            m_working = false;
        }
    }

    void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("SaveGameLoaded, success=" + status);
            // The callback runs only after a successful read, and a failed read drops the request
            // without calling it.
            m_listLoadData[0].callback(data);
        }
        else
        {
            Debug.LogWarning("Error reading game: " + status);
        }
        m_listLoadData.RemoveAt(0);
        if (m_listLoadData.Count > 0)
        {
            LoadFromCloud(); // load next
        }
        else
        {
            m_work = EWork.eNone;
            m_isSuccess = true; // 끝
            m_working = false;
        }
    }

    /// <summary>
    /// The callback ignores the choice, so picking a slot on this screen changes nothing in this
    /// class.
    /// </summary>
    public void showUI()
    {
        ShowSaveSystemUI(Social.localUser,(SelectUIStatus status, ISavedGameMetadata game) =>  { });
    }

    private void ShowSaveSystemUI(ILocalUser user, Action<SelectUIStatus, ISavedGameMetadata> callback)
    {

        // Upper limit on how many saves the selection screen lists.
        uint maxValue = 3;
        bool allowAdd = true;
        bool allowDelete = true;

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        if (savedGameClient != null)
        {
            savedGameClient.ShowSelectSavedGameUI(
                user.userName + "'s saves",
                maxValue,
                allowAdd,
                allowDelete,
                (status, saveGame) =>
                {
                    // Anything other than a selection, including the player backing out or an
                    // error, closes the screen without a save.
                    if (status != SelectUIStatus.SavedGameSelected)
                    {
                        return;
                    }
                    if (callback != null)
                        callback(status, saveGame);
                });
        }
        else
        {
            Debug.LogError("Save Game client is null...");
        }
    }
}
