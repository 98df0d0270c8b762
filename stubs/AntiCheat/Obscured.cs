// Stand-in for the Anti-Cheat Toolkit's obscured types and ObscuredPrefs. A value is kept XORed
// with the crypto key that was current when it was set. ObscuredPrefs keeps each value encrypted
// in PlayerPrefs with a check over key and value: a value that fails it reads as the default and
// calls onAlterationDetected.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes {
	public struct ObscuredInt {
		static int cryptoKey = 444444;
		readonly int currentKey;
		readonly int hiddenValue;

		ObscuredInt(int value) {
			currentKey = cryptoKey;
			hiddenValue = value ^ cryptoKey;
		}

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }
		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.hiddenValue ^ value.currentKey; }
		public static ObscuredInt operator ++(ObscuredInt value) { return (int)value + 1; }
		public static ObscuredInt operator --(ObscuredInt value) { return (int)value - 1; }
		public override string ToString() { return ((int)this).ToString(); }
	}

	public struct ObscuredByte {
		static byte cryptoKey = 244;
		readonly byte currentKey;
		readonly byte hiddenValue;

		ObscuredByte(byte value) {
			currentKey = cryptoKey;
			hiddenValue = (byte)(value ^ cryptoKey);
		}

		public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }
		public static implicit operator ObscuredByte(byte value) { return new ObscuredByte(value); }
		public static implicit operator byte(ObscuredByte value) { return (byte)(value.hiddenValue ^ value.currentKey); }
		public override string ToString() { return ((byte)this).ToString(); }
	}

	public struct ObscuredBool {
		static byte cryptoKey = 215;
		readonly byte currentKey;
		readonly byte hiddenValue;

		ObscuredBool(bool value) {
			currentKey = cryptoKey;
			hiddenValue = (byte)((value ? 1 : 0) ^ cryptoKey);
		}

		public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }
		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return (value.hiddenValue ^ value.currentKey) == 1; }
	}

	/// <summary>The game keeps no obscured floats; only the key is set.</summary>
	public struct ObscuredFloat {
		static int cryptoKey = 230887;

		public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }
	}

	public static class ObscuredPrefs {
		public static Action onAlterationDetected;

		static byte[] Mask(string key, byte[] data) {
			byte[] pad = SHA256.HashData(Encoding.UTF8.GetBytes("obscured:" + key));
			byte[] result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
				result[i] = (byte)(data[i] ^ pad[i % pad.Length]);
			return result;
		}

		static string Check(string key, string payload) {
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key + "|" + payload)), 0, 8);
		}

		static void Set(string key, char type, string value) {
			string payload = type + Convert.ToBase64String(Mask(key, Encoding.UTF8.GetBytes(value)));
			PlayerPrefs.SetString(key, payload + ":" + Check(key, payload));
		}

		/// <summary>The plain value stored with that type, null when missing or altered.</summary>
		static string Get(string key, char type) {
			if (!PlayerPrefs.HasKey(key))
				return null;
			string stored = PlayerPrefs.GetString(key, "");
			int colon = stored.LastIndexOf(':');
			if (colon < 1 || Check(key, stored.Substring(0, colon)) != stored.Substring(colon + 1)) {
				if (onAlterationDetected != null)
					onAlterationDetected();
				return null;
			}
			if (stored[0] != type)
				return null;
			return Encoding.UTF8.GetString(Mask(key, Convert.FromBase64String(stored.Substring(1, colon - 1))));
		}

		public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public static void DeleteAll() { PlayerPrefs.DeleteAll(); }
		public static void Save() { PlayerPrefs.Save(); }

		public static int GetInt(string key, int defaultValue = 0) {
			string value = Get(key, 'i');
			return value == null ? defaultValue : int.Parse(value);
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString()); }

		public static string GetString(string key, string defaultValue = "") {
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetString(string key, string value) { Set(key, 's', value); }

		public static bool GetBool(string key, bool defaultValue) {
			string value = Get(key, 'b');
			return value == null ? defaultValue : value == "1";
		}

		public static void SetBool(string key, bool value) { Set(key, 'b', value ? "1" : "0"); }

		public static byte[] GetByteArray(string key, byte defaultValue, int length) {
			string value = Get(key, 'a');
			if (value != null)
				return Convert.FromBase64String(value);
			byte[] array = new byte[length];
			for (int i = 0; i < length; i++)
				array[i] = defaultValue;
			return array;
		}

		public static void SetByteArray(string key, byte[] value) { Set(key, 'a', Convert.ToBase64String(value)); }
	}
}
