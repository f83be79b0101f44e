using System.Text.Json;

namespace CitySim.Simulation.Core
{
    /// <summary>
    /// A data table: one JSON object of named values, read through typed getters. A missing name
    /// throws a KeyNotFoundException.
    /// </summary>
    public sealed class DataTable
    {
        private readonly JsonElement _root;

        private DataTable(JsonElement root)
        {
            _root = root;
        }

        public static DataTable Parse(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return new DataTable(doc.RootElement.Clone());
        }

        public int GetInt(string name) => _root.GetProperty(name).GetInt32();

        public float GetFloat(string name) => _root.GetProperty(name).GetSingle();
    }
}
