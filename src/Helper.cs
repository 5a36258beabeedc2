using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using TMPro;
using DG.Tweening;

/// <summary>
/// Shared helpers: the save files' cipher and (de)serialization, the data file reader, and the
/// tween helpers the UI and battle units use.
/// </summary>
public static class Helper
{
	/// <summary>
	/// AES with a key made from the key string; the random IV is written in front of the data.
	/// </summary>
	public static byte[] Encrypt(byte[] _data, string _key)
	{
		if (_data == null) return null;
		try
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_key));
				aes.GenerateIV();
				using (MemoryStream ms = new MemoryStream())
				{
					ms.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(_data, 0, _data.Length);
					}
					return ms.ToArray();
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Encrypt failed: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Returns null when the data is too short, damaged or made with another key.
	/// </summary>
	public static byte[] Decrypt(byte[] _data, string _key)
	{
		if (_data == null || _data.Length <= 16) return null;
		try
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_key));
				byte[] iv = new byte[16];
				Array.Copy(_data, iv, 16);
				aes.IV = iv;
				return aes.CreateDecryptor().TransformFinalBlock(_data, 16, _data.Length - 16);
			}
		}
		catch (CryptographicException)
		{
			return null;
		}
	}

	public static byte[] SerializeToByteArray(object _obj)
	{
		if (_obj == null) return null;
		try
		{
			BinaryFormatter bf = new BinaryFormatter();
			using (MemoryStream ms = new MemoryStream())
			{
				bf.Serialize(ms, _obj);
				return ms.ToArray();
			}
		}
		catch (Exception e)
		{
			Debug.Log("Serialize failed: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Returns the default value when the data is missing or not a T.
	/// </summary>
	public static T Deserialize<T>(byte[] _data)
	{
		if (_data == null || _data.Length == 0) return default(T);
		try
		{
			BinaryFormatter bf = new BinaryFormatter();
			using (MemoryStream ms = new MemoryStream(_data))
			{
				object obj = bf.Deserialize(ms);
				return obj is T ? (T)obj : default(T);
			}
		}
		catch (Exception e)
		{
			Debug.Log("Deserialize failed: " + e.Message);
			return default(T);
		}
	}

	public static T DeepCopy<T>(T _obj)
	{
		return Deserialize<T>(SerializeToByteArray(_obj));
	}

	/// <summary>
	/// The data files ship as plain text under Resources, so they are read as they stand.
	/// </summary>
	public static string getTextFromEncryptedResource(string _path, string _name)
	{
		TextAsset asset = Resources.Load<TextAsset>(_path);
		if (asset == null)
		{
			Debug.LogError("No data file " + _path + " (" + _name + ")");
			return string.Empty;
		}
		return asset.text;
	}

	/// <summary>
	/// The device's region as a lower-case ISO code from its locale ("de_DE.UTF-8" or "de_DE@euro"
	/// give "de"), or an empty string when the locale names none.
	/// </summary>
	public static string get_country_code()
	{
		string locale = Environment.GetEnvironmentVariable("LC_ALL");
		if (string.IsNullOrEmpty(locale)) locale = Environment.GetEnvironmentVariable("LANG");
		if (string.IsNullOrEmpty(locale)) return string.Empty;
		int dot = locale.IndexOfAny(new char[] { '.', '@' });
		if (dot >= 0) locale = locale.Substring(0, dot);
		int sep = locale.IndexOfAny(new char[] { '_', '-' });
		return sep >= 0 && locale.Length - sep == 3 ? locale.Substring(sep + 1).ToLower() : string.Empty;
	}

	/// <summary>
	/// Counts the label from one number to the other over the duration, in "n0" format.
	/// </summary>
	public static void tween_number(TextMeshProUGUI _text, int _from, int _to, float _duration)
	{
		_text.transform.DOKill();
		int cur = _from;
		DOTween.To(() => cur, x => { cur = x; _text.text = cur.ToString("n0"); }, _to, _duration)
			.SetEase(Ease.Linear)
			.SetId(_text.transform);
	}

	/// <summary>
	/// Sets the time scale of every tween tagged with _tag; _withFinished also reaches tweens that
	/// have already played to the end.
	/// </summary>
	public static void tween_time_scale(int _tag, float _timeScale, bool _withFinished = false)
	{
		List<Tween> tweens = DOTween.TweensById(_tag, !_withFinished);
		if (tweens == null)
			return;
		foreach (Tween t in tweens)
		{
			t.timeScale = _timeScale;
		}
	}

	/// <summary>
	/// Cubic Bezier between a and d with control points b and c, at t from 0 to 1.
	/// </summary>
	public static float bezierat_in(float a, float b, float c, float d, float t)
	{
		float u = 1f - t;
		return u * u * u * a + 3f * t * u * u * b + 3f * t * t * u * c + t * t * t * d;
	}

	/// <summary>
	/// Sets the alpha of every sprite and UI graphic under _root, the root included.
	/// </summary>
	public static void set_cascade_opacity(Transform _root, float _alpha)
	{
		foreach (SpriteRenderer sr in _root.GetComponentsInChildren<SpriteRenderer>(true))
		{
			Color c = sr.color; c.a = _alpha; sr.color = c;
		}
		foreach (Graphic g in _root.GetComponentsInChildren<Graphic>(true))
		{
			Color c = g.color; c.a = _alpha; g.color = c;
		}
	}

	/// <summary>
	/// Fades every sprite and UI graphic under _root to _alpha over the duration.
	/// </summary>
	public static void tween_cascade_opacity(Transform _root, float _alpha, float _duration)
	{
		foreach (SpriteRenderer sr in _root.GetComponentsInChildren<SpriteRenderer>(true))
		{
			sr.DOFade(_alpha, _duration);
		}
		foreach (Graphic g in _root.GetComponentsInChildren<Graphic>(true))
		{
			g.DOFade(_alpha, _duration);
		}
	}
}
