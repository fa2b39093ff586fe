using System.Collections.Generic;

namespace PMod.Save
{
    /// <summary>
    /// How many objects of each type were ever collected, over all attempts, kept in
    /// saveData.objectCounts.
    /// </summary>
    public class ObjectCountsSave : SingletonMonoBehaviour<ObjectCountsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        /// <summary>
        /// Adds one attempt's counts by name index. Null (no attempt data) adds nothing.
        /// </summary>
        public void AddCounts(Dictionary<int, int> counts)
        {
            if (counts == null)
            {
                return;
            }

            var saved = saveFile.saveData.objectCounts;
            foreach (var entry in counts)
            {
                if (entry.Value <= 0)
                {
                    continue;
                }
                int index = saved.FindIndex(c => c.u16MonoNameIndex == entry.Key);
                if (index == -1)
                {
                    saved.Add(new ObjectCount { u16MonoNameIndex = entry.Key, count = entry.Value });
                }
                else
                {
                    saved[index] = new ObjectCount { u16MonoNameIndex = entry.Key, count = saved[index].count + entry.Value };
                }
            }
            saveFile.WriteSaveFile();
        }
    }
}
