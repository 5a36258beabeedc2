/*
 * A serializable class with no fields whose constructor and clear do nothing.
 */
using UnityEngine;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class UserEtcDataV1
{
    public UserEtcDataV1()
    { }

    public void clear()
    {
    }
}
