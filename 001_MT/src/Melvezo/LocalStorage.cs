/*
 * Saves an object as one JSON file and loads it back. LocalStorage sets the path, which is
 * BasePath joined with SavePath, and defines the save and load calls. LocalJsonStorage writes one
 * top-level object with a "Meta" entry holding the format version and save time, then a "Body"
 * entry that subclasses write in Serialize and read in Deserialize. Load first resets MetaData and
 * reads Meta. It reads Body only when Meta parsed, and then calls Validate. Exceptions raised
 * while parsing are logged and reported as a false result.
 */
using System;
using System.Diagnostics;
using System.IO;

using Newtonsoft.Json;
using Melvezo;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// 로컬 파일 저장소의 기본 클래스.
    /// </summary>
    abstract public class LocalStorage
    {
        public virtual string BasePath
        {
            get { return Application.persistentDataPath; }
        }

        abstract public string SavePath { get; }

        /// <summary>
        /// Path.Combine returns SavePath alone when SavePath is rooted, so a subclass may give an
        /// absolute path instead of one under BasePath.
        /// </summary>
        public string FullPath { get { return Path.Combine(BasePath, SavePath); } }

        public virtual int SaveFormatVersion { get { return 1; } }
        public virtual int LoadedFormatVersion { get { return 1; } }

        public virtual DateTime Timestamp { get { return DateTime.MinValue; } }

        abstract public bool Save();
        abstract public bool Load();

        /// <summary>
        /// When this is false, LocalJsonStorage.Save calls IOSDeviceEx.SetNoBackupFlag on the file
        /// it just wrote.
        /// </summary>
        public virtual bool IOSBackupFlag { get { return true; } }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so this can be called before any
        /// save.
        /// </summary>
        public void Delete() { File.Delete(FullPath); }
        /// <summary>
        /// Load calls this after ResetMetaData when parsing fails before the metadata was read.
        /// Overrides are where the body data gets its default values.
        /// </summary>
        public virtual void MakeDefault() { ResetMetaData(); }
        public virtual void ResetMetaData() { }
    }

    /// <summary>
    /// JSON 형식의 간단한 로컬 저장소.
    /// 메타데이터와 실제 사용할 데이터를 구분해서 다룰 수 있도록 하였다.
    /// 쓰기는 새로 시작해서 기록한다.
    /// 읽기는 데이터를 읽기 전에, 메타데이터를 읽어서, 버전 정보등을
    /// 확인하여, 파싱 불가능한 경우에 대한 예외 처리를 할 수 있도록 하였다.
    /// 파일 전체를 메모리로 올리고 수정된 내용을 다시 파일로 덮어쓰는 형식으로
    /// 진행되는 간단한 방식이므로 빈번한 갱신이 필요하거나, 큰 크기의 데이터를
    /// 다루는 예는 맞지 않는다.
    /// </summary>
    abstract public class LocalJsonStorage : LocalStorage
    {
        #region Nestel Classes
        /// <summary>
        /// Only Version and Timestamp are written to the file. Valid exists only in memory and
        /// records whether the last Load read the Meta block.
        /// </summary>
        [Serializable]
        public class Meta
        {
            public bool Valid;
            public int Version;
            public DateTime Timestamp;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Shared by Save, which refreshes it before writing, by Load, which resets and refills it,
        /// and by LoadedFormatVersion and Timestamp.
        /// </summary>
        public LocalJsonStorage.Meta MetaData = new LocalJsonStorage.Meta();
        public bool UseIndentedFormat;
        #endregion

        #region Constructor
        protected LocalJsonStorage() { }
        #endregion

        #region Properties
        /// <summary>
        /// Every Load starts with ResetMetaData, so a missing file reports the current format. For
        /// example, with SaveFormatVersion 3 this reads 3 until a file whose Meta says 2 is loaded.
        /// </summary>
        public override int LoadedFormatVersion { get { return MetaData.Version; } }
        public override DateTime Timestamp { get { return MetaData.Timestamp; } }

        /// <summary>
        /// 없는 것이나 마찬가지로 로드할 것이므로, default로 세팅해야 한다.
        /// </summary>
        public override void ResetMetaData()
        {
            // Valid starts false so that Load reads the body only after DeserializeMeta has
            // succeeded.
            MetaData.Valid = false;
            MetaData.Version = SaveFormatVersion;
            MetaData.Timestamp = DateTime.MinValue;
        }
        #endregion

        #region Void Save & Load
        public override bool Save()
        {
            // StreamWriter replaces any existing file. Exceptions from opening or writing are not
            // caught here, so Save returns true whenever it returns at all.
            using (var streamWriter = new StreamWriter(FullPath))
            using (var writer = new JsonTextWriter(streamWriter))
            {
                writer.Formatting = UseIndentedFormat ? Formatting.Indented : Formatting.None;

                writer.StartObject();
                writer.PropertyName("Meta");
                // SerializeMetadata first stamps MetaData with SaveFormatVersion and the current
                // time, so after a save the in-memory metadata matches the file.
                SerializeMetadata(writer);
                writer.PropertyName("Body");
                Serialize(writer);
                writer.EndObject();
                writer.Close();
            }

            // This runs after the using block has closed the file.
            if(!IOSBackupFlag)
            {
                IOSDeviceEx.SetNoBackupFlag(FullPath);
            }

            return true;
        }

        public override bool Load()
        {
            // Resetting first means every early return below leaves default metadata behind.
            ResetMetaData();

            if (!File.Exists(FullPath))
                return false;

            // The text is read only to test for emptiness; parsing reopens the file. An empty file
            // returns false without calling MakeDefault.
            string text = File.ReadAllText(FullPath);

            if (text.IsNullOrEmpty())
                return false;

            using (var streamReader = new StreamReader(FullPath))
            using (var reader = new JsonTextReader(streamReader))
            {
                try
                {
                    reader.Read();
                    reader.StartObject();

                    reader.PropertyName("Meta");
                    DeserializeMeta(reader);

                    // DeserializeMeta catches its own errors and clears Valid. A bad Meta block
                    // therefore returns false here, leaving the body untouched and MakeDefault
                    // uncalled.
                    if (!MetaData.Valid)
                        return false;

                    reader.PropertyName("Body");
                    Deserialize(reader);
                    reader.EndObject();

                    // Validate runs only after the body parsed. An exception it throws reaches the
                    // catch below with Valid true.
                    Validate();
                }
                catch (Exception ex)
                {
                    string clsName = GetType().Name;

                    // Valid is false here only when the failure came before DeserializeMeta
                    // finished, such as a file that does not open with an object or lacks "Meta".
                    // The data is replaced with defaults.
                    if (!MetaData.Valid)// 깔끔한 초기 로딩이 실패한 경우
                    {
                        ResetMetaData(); MakeDefault();
                        UnityEngine.Debug.LogWarning("LocalJsonStorage.Load(): Parsing failed. Default value loaded: " + clsName);
                    }
                    else// 메타데이터는 읽었으나 본문 파싱이 실패한 경우
                    {
                        // Here Meta was read but Body or Validate threw, possibly after part of
                        // the body was applied. Defaults are not restored.
                        UnityEngine.Debug.LogError("LocalJsonStorage.Load(): Parsing failed. loading stopped: " + clsName + "\n" + ex);
                    }

                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Virtual Validate
        protected virtual void Validate()
        {
        }
        #endregion

        #region Method Serialize & Deserialize
        protected abstract void Serialize(JsonWriter stream);
        protected abstract void Deserialize(JsonReader stream);
        #endregion

        #region Method Serialize & Deserialize MetaData
        void SerializeMetadata(JsonTextWriter w)
        {
            MetaData.Version = SaveFormatVersion;
            MetaData.Timestamp = DateTime.Now.ToClockTime();

            w.StartObject();
            w.Property("Version", MetaData.Version);
            // The time is stored as the long from DateTime.ToBinary, and DeserializeMeta reads it
            // back with PropertyFromLong.
            w.Property("Timestamp", MetaData.Timestamp.ToBinary());
            w.EndObject();
        }

        void DeserializeMeta(JsonTextReader r)
        {
            try
            {
                r.StartObject();
                r.Property("Version", out MetaData.Version);
                r.PropertyFromLong("Timestamp", out MetaData.Timestamp);
                r.EndObject();

                // This line is reached only when all four reader calls returned without throwing.
                MetaData.Valid = true;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("LocalJsonStorage.DeserializeMeta(): " + ex);
                MetaData.Valid = false;
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// Logs one line per JSON token giving its depth, line:position, token type, value and
        /// value type.
        /// </summary>
        void DumpTokens(StreamReader streamReader)
        {
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                // Keeps streamReader open when jsonReader is disposed, so the stream can be
                // rewound below.
                jsonReader.CloseInput = false;
                var sb = new System.Text.StringBuilder();

                while (jsonReader.Read())
                {
                    sb.AppendLine(jsonReader.Depth + ": " +
                                  jsonReader.LineNumber + ":" +
                                  jsonReader.LinePosition + " / " +
                                  jsonReader.TokenType + " / " +
                                  jsonReader.Value + " / " + jsonReader.ValueType);
                }

                UnityEngine.Debug.Log(sb.ToString());
            }

            // Rewinding the base stream lets a caller parse the same stream again after the dump.
            streamReader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
        }
        #endregion
    }
}
