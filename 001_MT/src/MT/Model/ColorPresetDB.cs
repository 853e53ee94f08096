/*
 * Loads the color presets for each body part from one JSON object keyed by preset name, then
 * stores each preset in a static field. Keys are matched to field names through nameof, so
 * renaming a field changes the key it reads. A missing or empty file logs a warning and leaves
 * every field as an empty preset.
 */
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT.Model
{
    /// <summary> 꾸미기 색 프리셋 db. 파일이 없거나 빠진 부위는 빈 프리셋이다. </summary>
    public static class ColorPresetDB
    {
        public const string DB_PATH = "Assets/MT/Resources/Town/ColorPresetDB.json";

        public static ColorPreset BodyPreset = new ColorPreset();
        public static ColorPreset HairPreset = new ColorPreset();
        public static ColorPreset EyebrowPreset = new ColorPreset();
        public static ColorPreset EyelashesPreset = new ColorPreset();
        public static ColorPreset LipsPreset = new ColorPreset();
        public static ColorPreset EyelashesPresetForMale = new ColorPreset();
        public static ColorPreset LipsPresetForMale = new ColorPreset();
        public static ColorPreset PupilPreset = new ColorPreset();

        public static void Load()
        {
            var presets = new Dictionary<string, ColorPreset>();

            string json = ResourcesEx.LoadText(DB_PATH);
            if (json.IsNullOrEmpty())
                Debug.LogWarning("ColorPresetDB not found: " + DB_PATH);
            else
                presets = JsonConvert.DeserializeObject<Dictionary<string, ColorPreset>>(json) ?? presets;

            // Each field is replaced by a new object, and a missing key yields a fresh empty
            // preset. After Load no field is null, but references taken before Load still point to
            // the old presets.
            BodyPreset = presets.GetOrDefault(nameof(BodyPreset)) ?? new ColorPreset();
            HairPreset = presets.GetOrDefault(nameof(HairPreset)) ?? new ColorPreset();
            EyebrowPreset = presets.GetOrDefault(nameof(EyebrowPreset)) ?? new ColorPreset();
            EyelashesPreset = presets.GetOrDefault(nameof(EyelashesPreset)) ?? new ColorPreset();
            LipsPreset = presets.GetOrDefault(nameof(LipsPreset)) ?? new ColorPreset();
            EyelashesPresetForMale = presets.GetOrDefault(nameof(EyelashesPresetForMale)) ?? new ColorPreset();
            LipsPresetForMale = presets.GetOrDefault(nameof(LipsPresetForMale)) ?? new ColorPreset();
            PupilPreset = presets.GetOrDefault(nameof(PupilPreset)) ?? new ColorPreset();
        }
    }
}
