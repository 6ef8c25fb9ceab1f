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
            dic.DictionaryChanged += (s, e) => events.Add(e);

            Assert.True(dic.TryAdd("流程0", 7));
            Assert.True(dic.TryRename("流程0", "流程1"));

            Assert.Equal(7, dic["流程1"]);
            Assert.False(dic.Items.ContainsKey("流程0"));
            Assert.Equal(new[] { DictionaryChangeType.Added, DictionaryChangeType.Renamed }, events.Select(e => e.ChangeType).ToArray());
            Assert.Equal("流程0", events[1].OldKey);
            Assert.Equal("流程1", events[1].NewKey);
        }
    }
}
