/*
 * Collects outgoing changes into batches of at most 50 and hands them out as UTF-8 JSON bytes. Add
 * moves the working list into a queue each time it reaches 50; GetChangeBytes returns the oldest
 * queued batch, then the partial working list, and finally an empty array. Example: 120 adds give
 * 50, 50 and 20 changes, then an empty array.
 */
using System.Collections.Generic;
using System.Text;
using Echo.Scenario;
using Newtonsoft.Json;

namespace Echo.Networking
{
    public class ScenarioChangeCache
    {
        public bool IsEmpty => _buffer.Count == 0 && _changeList.Count == 0;

        private readonly Queue<List<ChangeInfo>> _buffer = new Queue<List<ChangeInfo>>();
        private readonly List<ChangeInfo> _changeList = new List<ChangeInfo>();

        private const int MAX_CHANGE_COUNT = 50;

        public void Add(ChangeInfo change)
        {
            _changeList.Add(change);
            if (_changeList.Count == MAX_CHANGE_COUNT)
            {
                _buffer.Enqueue(new List<ChangeInfo>(_changeList));
                _changeList.Clear();
            }
        }

        public void Clear()
        {
            _buffer.Clear();
            _changeList.Clear();
        }

        public byte[] GetChangeBytes()
        {
            if (_buffer.TryDequeue(out var changeList))
            {
                return Serialize(changeList);
            }

            if (_changeList.Count == 0)
            {
                return System.Array.Empty<byte>();
            }

            changeList = new List<ChangeInfo>(_changeList);
            _changeList.Clear();
            return Serialize(changeList);
        }

        private static byte[] Serialize(List<ChangeInfo> changes)
        {
            var json = JsonConvert.SerializeObject(changes, Formatting.None);
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
