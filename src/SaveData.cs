/*
 * Keeps named values as floats in an in-memory cache backed by PlayerPrefs, and mirrors them into
 * a rule engine's "save_data" binder. Every public accessor and the SaveToDisk property act on
 * DollyApp.Instance.SaveData, not on this instance's own fields. AppAwake fills the cache from the
 * tracked keys. A write reaches disk at once only with writeThrough; otherwise it waits for _Flush
 * during scene transitions, which writes only when SaveToDisk is true. Bools are stored as 1 or 0
 * and ints as floats.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

public class SaveData : MonoBehaviour
{
	private const string TrackedKeys = "DollySaveData_TrackedKeys";
	private const string KeyFormat = "DollySaveData_{0}_{1}";
	/// <summary>
	/// Short keys that have ever been written to disk, saved as JSON. PlayerPrefs has no way to
	/// enumerate its keys, so this list is what lets LoadAll find them.
	/// </summary>
	private HashSet<string> _trackedKeys;
	private readonly Dictionary<string, float> _cache = new Dictionary<string, float>();

	public class ChatBinder : BaseDataBinder
	{
		private readonly SaveData _saveData;

		public ChatBinder(SaveData saveData, float[] chatArray)
			: base(chatArray)
		{
			_saveData = saveData;
			foreach (var key in saveData._trackedKeys)
			{
				// Seeds the binder from the cache with every tracked key.
				SetValueFromSaveData(key, saveData._GetFloat(key));
			}
		}

		public override void SetValue(ChatVariableId key, float val, float timeout)
		{
			base.SetValue(key, val, timeout);
			// Passing false stops the value from being pushed back into this binder, and leaves it
			// in memory until the next flush.
			_saveData.SetValue(RuleEngine.VariableStringMapper.GetString(key.Value), val, false, false);
		}

		public void SetValueFromSaveData(string key, float val)
		{
			// Values loaded from save data are given an infinite timeout.
			base.SetValue(RuleEngine.VariableStringMapper[key], val, float.PositiveInfinity);
		}
	}

	private ChatBinder _chatBinder;

	private bool _saveToDisk;
	public bool SaveToDisk
	{
		get { return DollyApp.Instance.SaveData._saveToDisk; }
		set { DollyApp.Instance.SaveData._saveToDisk = value; }
	}

	public void SetBool(string key, bool value)
	{
		SetBool(key, value, false);
	}

	public void SetBool(string key, bool value, bool writeThrough)
	{
		DollyApp.Instance.SaveData._SetBool(key, value, writeThrough);
	}

	public void SetInt(string key, int value)
	{
		SetInt(key, value, false);
	}

	public void SetInt(string key, int value, bool writeThrough)
	{
		DollyApp.Instance.SaveData._SetInt(key, value, writeThrough);
	}

	public void SetFloat(string key, float value)
	{
		SetFloat(key, value, false);
	}

	public void SetFloat(string key, float value, bool writeThrough)
	{
		DollyApp.Instance.SaveData._SetFloat(key, value, writeThrough);
	}

	public bool GetBool(string key)
	{
		return DollyApp.Instance.SaveData._GetBool(key);
	}

	public int GetInt(string key)
	{
		return DollyApp.Instance.SaveData._GetInt(key);
	}

	public float GetFloat(string key)
	{
		return DollyApp.Instance.SaveData._GetFloat(key);
	}

	public void Flush()
	{
		DollyApp.Instance.SaveData._Flush();
	}

	public void ReloadFromDisk()
	{
		DollyApp.Instance.SaveData._ReloadFromDisk();
	}

	[UsedImplicitly]
	private void AppAwake()
	{
		LoadAll();
		DollyApp.Instance.DuringSceneTransition += _Flush;
	}

	public void SetChatBinder(RuleEngine ruleEngine)
	{
		_chatBinder = ruleEngine.GetBinder("save_data", chatArray => new ChatBinder(this, chatArray));
	}

	private void _SetBool(string key, bool value, bool writeThrough)
	{
		// true is stored as 1 and false as 0. _GetBool treats any value above 0 as true.
		SetValue(key, value ? 1 : 0, true, writeThrough);
	}

	private void _SetInt(string key, int value, bool writeThrough)
	{
		SetValue(key, value, true, writeThrough);
	}

	private void _SetFloat(string key, float value, bool writeThrough)
	{
		SetValue(key, value, true, writeThrough);
	}

	private bool _GetBool(string key)
	{
		return GetValue(key) > 0;
	}

	private int _GetInt(string key)
	{
		// The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
		return (int)GetValue(key);
	}

	private float _GetFloat(string key)
	{
		return GetValue(key);
	}

	private string MakeFullKey(string shortKey)
	{
		// For example, "Door_Open" becomes "dollysavedata_float_door_open". Keys that differ only
		// by case share one PlayerPrefs entry on disk, though they stay separate in the cache.
		return string.Format(KeyFormat, "float", shortKey).ToLowerInvariant();
	}

	private float GetValue(string key)
	{
		float val;
		// A missing key leaves val at its default, so the result is 0.
		_cache.TryGetValue(key, out val);

		return val;
	}

	private void SetValue(string key, float value, bool propagateToChatBinder = true, bool writeThrough = false)
	{
		if (propagateToChatBinder && _chatBinder != null)
		{
			// The binder is updated before the cache. It stays null until SetChatBinder is called.
			_chatBinder.SetValueFromSaveData(key, value);
		}

		_cache[key] = value;
		if (writeThrough)
			_Flush(key, value);
	}

	private void LoadAll()
	{
		// The "[]" default gives an empty set on first run.
		_trackedKeys = JsonConvert.DeserializeObject<HashSet<string>>(PlayerPrefs.GetString(TrackedKeys, "[]"));
		foreach (var key in _trackedKeys)
		{
			_cache[key] = PlayerPrefs.GetFloat(MakeFullKey(key));
		}
	}

	private void _ReloadFromDisk()
	{
		_trackedKeys.Clear();
		// Cached values that were never flushed are lost here.
		_cache.Clear();
		LoadAll();
	}

	private void _Flush()
	{
		// If we haven't explicitly enabled (even for emulation) saving to disk,
		// bail out.
		if (!_saveToDisk)
			return;
		
		// Writes every cached key, including ones loaded unchanged. PlayerPrefs.Save runs once per
		// key.
		foreach (var pair in _cache)
		{
			_Flush(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// The writeThrough path calls this directly, so it writes even when SaveToDisk is false.
	/// </summary>
	private void _Flush(string key, float value)
	{
		AddTrackedKey(key);
		PlayerPrefs.SetFloat(MakeFullKey(key), value);
		PlayerPrefs.Save();
	}

	private void AddTrackedKey(string key)
	{
		// HashSet.Add returns false for a key already present, so the JSON is rewritten only when
		// a new key appears.
		if (!_trackedKeys.Add(key))
			return;

		PlayerPrefs.SetString(TrackedKeys, JsonConvert.SerializeObject(_trackedKeys));
	}
}
