/*
 * Holds string key/value configuration and reads typed values from it, parsing bools, ints and
 * floats each time they are read. Values come from a ConfigVariableAsset, such as the build config
 * under Resources, or from a text file of key=value lines. They can be merged into another
 * instance or sent to the watcher's dev variables when the key contains a dot. Strict getters
 * throw on a missing key, while the overloads that take a default return it. Load keeps existing
 * values unless overwrite or the entry's Overload flag is set, whereas the file loader overwrites
 * by default.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


namespace Melvezo
{
  public class ConfigVariables
  {
    public const string BUILD_CONFIG_PATH          = "Assets/Resources/SUF/BuildConfig.asset";
    public const string BUILD_CONFIG_RESOURCE_PATH = "SUF/BuildConfig";


    /// <summary>
    /// Every method and the indexer read and write this one dictionary. It is public, so callers
    /// can also edit it directly. The default string comparer is case-sensitive, so "Debug" and
    /// "debug" are separate keys.
    /// </summary>
    public Dictionary<string, string> KeyValues = new Dictionary<string, string>();

    public ConfigVariables()
    {
    }



    public void Add(string key, string value)
    {
      // Dictionary.Add throws on a key that already exists; use Set or the indexer to replace a
      // value.
      KeyValues.Add(key, value);
    }



    public bool Rename(string key, string newKey)
    {
      return KeyValues.Rename(key, newKey);
    }



    public bool Remove(string key)
    {
      return KeyValues.Remove(key);
    }



    public bool Contain(string key)
    {
      return KeyValues.ContainsKey(key);
    }



    public bool IsBool(string key)
    {
      return KeyValues.GetOrDefault(key).IsBoolString();
    }



    public string Get(string key)
    {
      return KeyValues.GetOrDefault(key);
    }



    public bool Set(string key, string value)
    {
      return KeyValues.AddOrUpdate(key, value);
    }



    public bool GetBool(string key)
    {
      // Unlike the overload with a default, which accepts only "True" or "true", this one passes
      // the text to IsBoolTrueString.
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        throw new Exception("No Such Key: " + key);

      return value.IsBoolTrueString();
    }



    public int GetInt(string key)
    {
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        throw new Exception("No Such Key: " + key);

      // A value that is present but not an integer, such as "3.5" or "3000000000", throws from
      // Int32.Parse rather than being reported as a missing key.
      return Int32.Parse(value);
    }



    public float GetFloat(string key)
    {
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        throw new Exception("No Such Key: " + key);

      // Single.Parse uses the current culture's number format.
      return Single.Parse(value);
    }



    public bool GetBool(string key, bool defaultValue)
    {
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        return defaultValue;

      // Only an exact "True" or "true" counts as true, so "TRUE" or "1" gives false rather than
      // the default.
      return value == "True" || value == "true";
    }



    public int GetInt(string key, int defaultValue)
    {
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        return defaultValue;

      // The default covers only a missing key; malformed text still throws.
      return Int32.Parse(value);
    }



    public float GetFloat(string key, float defaultValue)
    {
      var value = KeyValues.GetOrDefault(key);
      if (value == null)
        return defaultValue;

      return Single.Parse(value);
    }



    /// <summary>
    /// Copies this instance into config, not the other way round. With overwrite false, keys that
    /// config already has keep their values.
    /// </summary>
    public void MergeTo(ConfigVariables config, bool overwrite = true)
    {
      foreach (var kvp in KeyValues) {
        if (overwrite)
          config.KeyValues.AddOrUpdate(kvp.Key, kvp.Value);
        else if (!config.KeyValues.ContainsKey(kvp.Key))
          config.KeyValues.Add(kvp.Key, kvp.Value);
      }
    }



    public void Load(ConfigVariableAsset asset, bool overwrite = false)
    {
      for (var i = 0; i < asset.KeyValues.Count; ++i) {
        var keyValue = asset.KeyValues[i];
        // An entry's Overload flag forces replacement even when overwrite is false; otherwise
        // TryAdd leaves an existing value in place.
        if (overwrite || keyValue.Overload)
          KeyValues.AddOrUpdate(keyValue.Key, keyValue.Value);
        else
          KeyValues.TryAdd(keyValue.Key, keyValue.Value);
      }
    }



    public void Clear()
    {
      KeyValues.Clear();
    }



    public void Dump()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetType().Name + ".Dump():");
      foreach (var kvp in KeyValues)
        buf.AppendLine(kvp.Key + " / " + kvp.Value);
      Debug.Log(buf);
    }



    public bool SetBool(string key, bool value)
    {
      return KeyValues.AddOrUpdate(key, value ? "True" : "False");
    }



    public bool ToggleBool(string key)
    {
      // Throws on a missing key via GetBool. The "True"/"False" it stores can be read back by both
      // GetBool overloads.
      var toggledValue = !GetBool(key);
      KeyValues.AddOrUpdate(key, toggledValue ? "True" : "False");
      return toggledValue;
    }



    public bool ToggleBool(string key, bool defaultValue)
    {
      // With a missing key and defaultValue true, this stores "False" and returns false.
      var toggledValue = !GetBool(key, defaultValue);
      KeyValues.AddOrUpdate(key, toggledValue ? "True" : "False");
      return toggledValue;
    }



    public void ApplyToDevVariable()
    {
      foreach (var kvp in KeyValues) {
        var key = kvp.Key;

        // 쩜 (splitter 가 없으면 대상이 아님
        if (key.IndexOf('.') < 0)
          continue;

        GameSystem.Watcher.EditVariable(key, kvp.Value);
      }
    }



    public void LoadBuildInfoVariables()
    {
      // A missing asset is skipped silently. Load runs without overwrite, so values already set
      // win unless the asset entry is marked Overload.
      var buildConfig = Resources.Load<ConfigVariableAsset>(BUILD_CONFIG_RESOURCE_PATH);
      if (buildConfig == null) {
        return;
      }

      Load(buildConfig);
    }



    public bool LoadConfigVariableFile(string path, bool overwrite = true)
    {
      // The path is resolved against the parent folder of Application.dataPath.
      path = UnityPath.PlatformCombine(Application.dataPath + "/..", path);
      var lines = FileEx.ReadAllLines(path);
      if (lines == null) {
        Debug.LogError("Config.LoadConfigVariableFile(): No file found: " + path);
        return false;
      }

      for (var i = 0; i < lines.Length; ++i) {
        var line = lines[i];

        // Skip Empty Line
        if (line.IsNullOrEmpty())
          continue;

        // 코멘트
        if (line[0] == '#')
          continue;

        // A result of zero or less rejects both a line with no '=' and a line that begins with '='
        // (an empty key).
        var slicePos = line.IndexOf('=');
        if (slicePos <= 0) {
          // The reported index i is zero-based, so the first line of the file appears as 0.
          Debug.LogError("ConfigVariables.LoadConfigVariableFile(): Invalid Line: " + i + " / " + line);
          continue;
        }

        string key, value;
        line.Slice(slicePos, out key, out value);
        key = key.Trim();
        value = value.Trim();

        // A key or value that is blank after trimming is rejected, so the file cannot set a value
        // to an empty string.
        if (key.IsNullOrEmpty() || value.IsNullOrEmpty()) {
          Debug.LogError("ConfigVariables.LoadConfigVariableFile(): Invalid Line: " + i + " / " + line);
          continue;
        }


        if (overwrite)
          KeyValues.AddOrUpdate(key, value);
        else
          KeyValues.TryAdd(key, value);
      }

      return true;
    }



    /// <summary>
    /// The getter returns null for a missing key instead of throwing; the setter adds or replaces.
    /// </summary>
    public string this[string key] { get { return KeyValues.GetOrDefault(key); } set { KeyValues.AddOrUpdate(key, value); } }
  }
}
