/*
 * Pins how ObservableConcurrentDictionary behaves on rename, on indexer writes and with string
 * keys, checked through return values and the DictionaryChanged events it raises.
 */
using MyVision;

namespace MyVision.Tests
{
    public class ObservableConcurrentDictionaryTests
    {
        [Fact]
        public void TryRename_MovesTheValueAndRaisesRenamed()
        {
            var dic = new ObservableConcurrentDictionary<string, int>();
            var events = new List<DictionaryChangedEventArgs<string, int>>();
            // Every event is kept, so the test can check their order and the old and new keys of
            // the rename.
            dic.DictionaryChanged += (s, e) => events.Add(e);

            Assert.True(dic.TryAdd("流程0", 7));
            Assert.True(dic.TryRename("流程0", "流程1"));

            Assert.Equal(7, dic["流程1"]);
            Assert.False(dic.Items.ContainsKey("流程0"));
            Assert.Equal(new[] { DictionaryChangeType.Added, DictionaryChangeType.Renamed }, events.Select(e => e.ChangeType).ToArray());
            Assert.Equal("流程0", events[1].OldKey);
            Assert.Equal("流程1", events[1].NewKey);

            // 改名为已有的键：不改名，两项都留着
            Assert.True(dic.TryAdd("流程2", 9));
            Assert.False(dic.TryRename("流程1", "流程2"));
            Assert.Equal(7, dic["流程1"]);
            Assert.Equal(9, dic["流程2"]);
            // The first three events are Added, Renamed and the Added for 流程2, so Skip(3) looks
            // only at what the refused rename raised.
            Assert.DoesNotContain(events.Skip(3), e => e.ChangeType == DictionaryChangeType.Renamed);
        }

        [Fact]
        public void Indexer_AddsNewKeysAndUpdatesExistingOnes()
        {
            var dic = new ObservableConcurrentDictionary<string, int>();
            var events = new List<DictionaryChangeType>();
            dic.DictionaryChanged += (s, e) => events.Add(e.ChangeType);

            dic["流程0"] = 1;
            // Assigning to an existing key raises Updated, not a second Added.
            dic["流程0"] = 2;

            Assert.Equal(2, dic["流程0"]);
            Assert.Equal(new[] { DictionaryChangeType.Added, DictionaryChangeType.Updated }, events.ToArray());
        }

        [Fact]
        public void StringKeys_IgnoreCaseForEveryLookup()
        {
            // The keys differ only in case, so every lookup below must find the same entry.
            var dic = new ObservableConcurrentDictionary<string, int>();
            dic.TryAdd("Flow", 5);

            Assert.True(dic.ContainsKey("FLOW"));
            Assert.Equal(5, dic["FLOW"]);
            Assert.True(dic.TryGetValue("flow", out int v) && v == 5);
            // Remove with a key in a different case still finds the entry, so the dictionary ends
            // up empty.
            Assert.True(dic.Remove("fLoW"));
            Assert.Empty(dic);
        }
    }
}
