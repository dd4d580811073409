/*
 * Keeps ad statistics counters in memory, keyed by label. register creates one StatEntry per
 * label, and addCount finds that entry and adds to a counter named after the StatType. Each entry
 * also records the time of the latest update.
 */
using System;
using System.Collections.Generic;
using GalvaNor.Common;
internal sealed partial class StatisticsManager
{
    private static StatisticsManager instance;
    private Dictionary<string, StatEntry> entries;
    public StatisticsManager()
    {
        entries = new Dictionary<string, StatEntry>();
    }
    public static StatisticsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new StatisticsManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Registers the label; a label already registered keeps its entry.
    /// </summary>
    public void register(int adType, string label)
    {
        if (!entries.ContainsKey(label))
        {
            entries.Add(label, new StatEntry(adType, label));
        }
    }
    /// <summary>
    /// Adds count under the type's name on the label's entry; an unknown label changes nothing.
    /// </summary>
    public void addCount(string label, StatType type, int count)
    {
        StatEntry entry;
        if (entries.TryGetValue(label, out entry))
        {
            // The enum name becomes the counter key, so StatType.load_count is stored under
            // "load_count".
            entry.addCount(type.ToString(), count);
        }
    }
    private sealed class StatRecord
    {
        public int Value;
        public string Text;
    }
    public sealed class StatEntry
    {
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
        public void addCount(string key, int count)
        {
            int total;
            // TryGetValue leaves total at 0 for a new key. For example, adding 1 and then 2 yields
            // 1 and then 3.
            counts.TryGetValue(key, out total);
            counts[key] = total + count;
            // lastTime covers the whole entry, while times records the latest update for each key.
            lastTime = TimeHelp.ConvertDateTimeToInt(DateTime.Now);
            times[key] = lastTime;
            dirty = true;
            MyDebug.Log("statistics " + label + " " + key + "=" + counts[key]);
        }
    }
    /// <summary>
    /// These names are used as counter keys, so renaming a member changes the stored keys.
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
