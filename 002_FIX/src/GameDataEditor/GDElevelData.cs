namespace GameDataEditor
{
    /// <summary>
    /// One row of the "level" schema in the GDE data file, read by its key ("1" to the max level).
    /// </summary>
    public class GDElevelData
    {
        public int levelUpExp { get; set; }
        public float attack { get; set; }
        public float health { get; set; }
        public float speed { get; set; }

        public GDElevelData(string key)
        {
            var item = GDEDataManager.GetItem("level", key);
            levelUpExp = item["levelUpExp"].GetInt32();
            attack = item["attack"].GetSingle();
            health = item["health"].GetSingle();
            speed = item["speed"].GetSingle();
        }
    }
}
