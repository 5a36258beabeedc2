// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat): the obscured types keep their value
// plainly (serializable, with implicit conversions both ways) and ObscuredPrefs keep theirs in
// PlayerPrefs under the same keys. Nothing is detected, so the detection callbacks never fire.
using System;
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
    {
        [SerializeField] int hiddenValue;
        ObscuredInt(int v) { hiddenValue = v; }
        public static implicit operator ObscuredInt(int v) => new ObscuredInt(v);
        public static implicit operator int(ObscuredInt v) => v.hiddenValue;
        public static ObscuredInt operator ++(ObscuredInt v) => new ObscuredInt(v.hiddenValue + 1);
        public static ObscuredInt operator --(ObscuredInt v) => new ObscuredInt(v.hiddenValue - 1);
        public bool Equals(ObscuredInt o) => hiddenValue == o.hiddenValue;
        public int CompareTo(ObscuredInt o) => hiddenValue.CompareTo(o.hiddenValue);
        public override bool Equals(object o) => o is ObscuredInt i ? Equals(i) : o is int n && n == hiddenValue;
        public override int GetHashCode() => hiddenValue.GetHashCode();
        public override string ToString() => hiddenValue.ToString();
        public string ToString(string format) => hiddenValue.ToString(format);
        public string ToString(string format, IFormatProvider provider) => hiddenValue.ToString(format, provider);
    }

    [Serializable]
    public struct ObscuredUInt : IEquatable<ObscuredUInt>
    {
        [SerializeField] uint hiddenValue;
        ObscuredUInt(uint v) { hiddenValue = v; }
        public static implicit operator ObscuredUInt(uint v) => new ObscuredUInt(v);
        public static implicit operator uint(ObscuredUInt v) => v.hiddenValue;
        public bool Equals(ObscuredUInt o) => hiddenValue == o.hiddenValue;
        public override bool Equals(object o) => o is ObscuredUInt u && Equals(u);
        public override int GetHashCode() => hiddenValue.GetHashCode();
        public override string ToString() => hiddenValue.ToString();
    }

    [Serializable]
    public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        [SerializeField] long hiddenValue;
        ObscuredLong(long v) { hiddenValue = v; }
        public static implicit operator ObscuredLong(long v) => new ObscuredLong(v);
        public static implicit operator long(ObscuredLong v) => v.hiddenValue;
        public bool Equals(ObscuredLong o) => hiddenValue == o.hiddenValue;
        public override bool Equals(object o) => o is ObscuredLong l && Equals(l);
        public override int GetHashCode() => hiddenValue.GetHashCode();
        public override string ToString() => hiddenValue.ToString();
        public string ToString(string format) => hiddenValue.ToString(format);
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        [SerializeField] float hiddenValue;
        ObscuredFloat(float v) { hiddenValue = v; }
        public static implicit operator ObscuredFloat(float v) => new ObscuredFloat(v);
        public static implicit operator float(ObscuredFloat v) => v.hiddenValue;
        public bool Equals(ObscuredFloat o) => hiddenValue.Equals(o.hiddenValue);
        public override bool Equals(object o) => o is ObscuredFloat f && Equals(f);
        public override int GetHashCode() => hiddenValue.GetHashCode();
        /// <summary>
        /// Uses the invariant culture, while ToString(format) below and a plain float's ToString()
        /// use the current one. So 1.5 prints as 1.5 here even where the decimal separator is a
        /// comma.
        /// </summary>
        public override string ToString() => hiddenValue.ToString(CultureInfo.InvariantCulture);
        public string ToString(string format) => hiddenValue.ToString(format);
    }

    [Serializable]
    public struct ObscuredBool
    {
        [SerializeField] bool hiddenValue;
        ObscuredBool(bool v) { hiddenValue = v; }
        public static implicit operator ObscuredBool(bool v) => new ObscuredBool(v);
        public static implicit operator bool(ObscuredBool v) => v.hiddenValue;
        public override string ToString() => hiddenValue.ToString();
    }

    [Serializable]
    public sealed class ObscuredString
    {
        [SerializeField] string hiddenValue;
        ObscuredString(string v) { hiddenValue = v; }
        public static implicit operator ObscuredString(string v) => v == null ? null : new ObscuredString(v);
        public static implicit operator string(ObscuredString v) => v?.hiddenValue;
        public static bool operator ==(ObscuredString a, ObscuredString b)
            => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.hiddenValue == b.hiddenValue);
        public static bool operator !=(ObscuredString a, ObscuredString b) => !(a == b);
        public override bool Equals(object o) => o is ObscuredString s ? this == s : o is string str && str == hiddenValue;
        public override int GetHashCode() => hiddenValue?.GetHashCode() ?? 0;
        public override string ToString() => hiddenValue;
        public int Length => hiddenValue?.Length ?? 0;
    }

    public static class ObscuredPrefs
    {
        /// <summary>
        /// The key is kept but never read, so changing it alters nothing that is saved; in the
        /// Anti-Cheat Toolkit the key changes how prefs are encrypted.
        /// </summary>
        public static string CryptoKey { get; set; } = "";
        public static Action onAlterationDetected;
        public static Action onPossibleForeignSavesDetected;
        public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);
        public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
        public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);
        public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
        public static void Save() => PlayerPrefs.Save();
    }
}

namespace CodeStage.AntiCheat.Storage
{
    /// <summary>Imported by the save classes; ObscuredPrefs is reached through ObscuredTypes.</summary>
    internal static class NamespaceMarker { }
}
