using System.Collections.Generic;
internal sealed partial class StatisticsManager
{
    private static StatisticsManager instance;
    private Dictionary<string, StatEntry> entries;
    public StatisticsManager()
    {
        entries = new Dictionary<string, StatEntry>();
    }
    private sealed class StatRecord
    {
        public int Value;
        public string Text;
    }
    public sealed class StatEntry
    {
        /// <summary>
        /// Ad sdk type code, same numbering as the AdManager type constants.
        /// </summary>
        private int adType;
        private string label;
        private Dictionary<string, StatRecord> records;
        private Dictionary<string, int> counts;
        private Dictionary<string, long> times;
        private bool dirty;
        private long lastTime;
        public StatEntry(int type, string name)
        {
            adType = type;
            label = name;
            records = new Dictionary<string, StatRecord>();
            counts = new Dictionary<string, int>();
            times = new Dictionary<string, long>();
            dirty = false;
            lastTime = 0L;
        }
    }
    /// <summary>
    /// Enum names match the keys used when counting per entry, so renaming one changes the recorded
    /// key.
    /// </summary>
    public enum StatType
    {
        load_count = 0,
        show_count = 1,
        reward_count = 2,
        click_manual = 3,
        click_robot = 4
    }
}
