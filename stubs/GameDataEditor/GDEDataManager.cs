// Stand-in for GameDataEditor's data manager: Init reads the data file (JSON: schema, then key, then field) from the resources.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace GameDataEditor
{
    public class GDEDataManager
    {
        static Dictionary<string, Dictionary<string, Dictionary<string, JsonElement>>> data;

        public static bool Init(string dataFilePath, bool encrypted = false)
        {
            var file = Resources.Load<TextAsset>(dataFilePath);
            if (file == null || encrypted) return false;
            data = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, JsonElement>>>>(file.text);
            return true;
        }

        // The fields of one item of a schema, by key.
        public static Dictionary<string, JsonElement> GetItem(string schema, string key) => data[schema][key];
    }
}
