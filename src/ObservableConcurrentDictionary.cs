/*
 * Wraps a ConcurrentDictionary in the IDictionary interface and raises DictionaryChanged after
 * changes made through its own indexer, TryAdd, TryRemove, TryRename and Clear. All data lives in
 * the public Items field. When TKey is string, keys compare ignoring case, so "Cam1" and "cam1"
 * are one entry. Events are raised synchronously on the calling thread after Items has changed,
 * except in Clear, which raises them before emptying. The interface Add and Remove overloads, and
 * calls made directly on Items, change data without any event.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace MyVision;

// 基于 ConcurrentDictionary 实现，实现相关的接口
public class ObservableConcurrentDictionary<TKey, TValue>
    : IDictionary<TKey, TValue> where TKey : notnull
{
    // 事件变更通知
    public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>>? DictionaryChanged;

    // 构造函数
    public ObservableConcurrentDictionary()
    {
    }

    // 原始字典对象，字符串类型的键忽略大小写
    public readonly ConcurrentDictionary<TKey, TValue> Items =
        new(IsStringKey ? (IEqualityComparer<TKey>)StringComparer.OrdinalIgnoreCase : EqualityComparer<TKey>.Default);

    // 实现 IDictionary<TKey, TValue> 接口成员
    public ICollection<TKey> Keys => Items.Keys;
    public ICollection<TValue> Values => Items.Values;
    public int Count => Items.Count;
    public bool IsReadOnly => ((ICollection<KeyValuePair<TKey, TValue>>)Items).IsReadOnly;

// 索引器实现
    public TValue this[TKey key]
    {
        // A missing key returns default(TValue) instead of throwing, and raises nothing.
        get => Items.TryGetValue(key, out var value) ? value : default!;
        set
        {
            // A new key is added (Added), an existing one overwritten (Updated).
            bool existed = Items.TryGetValue(key, out var oldValue);
            // Added or Updated is decided from the read above. When the key was new, OldValue in
            // the event is default.
            Items[key] = value;
            OnDictionaryChanged(existed ? DictionaryChangeType.Updated : DictionaryChangeType.Added,
                key, key, value, oldValue!);
        }
    }

    // 事件触发方法
    protected virtual void OnDictionaryChanged(DictionaryChangeType changeType,
        TKey newKey, TKey oldKey,
        TValue newValue, TValue oldValue)
    {
        // Copying the delegate to a local keeps the null check and the invocation on the same
        // list, even if a subscriber unsubscribes meanwhile.
        var handler = DictionaryChanged;
        if (handler != null)
        {
            // Each subscriber is called separately with its own event args. An exception in one is
            // written to debug output and the rest are still notified, so nothing propagates to
            // the code that made the change.
            foreach (EventHandler<DictionaryChangedEventArgs<TKey, TValue>> subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber(this,
                        new DictionaryChangedEventArgs<TKey, TValue>(
                            changeType, newKey, oldKey, newValue, oldValue));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"事件处理异常: {ex.Message}");
                }
            }
        }
    }

    #region 增强型原子操作方法

    // 原子添加操作（已存在则更新）
    public bool TryAdd(TKey key, TValue value)
    {
        // Updating an existing key returns true but raises no event. A key added by another
        // thread between the check and the add is updated the same way.
        if (Items.ContainsKey(key))
        {
            Items[key] = value; // 更新现有值
            return true;
        }

        // Only this path raises Added, with NewValue and OldValue both set to the stored value.
        if (Items.TryAdd(key, value))
        {
            OnDictionaryChanged(
                DictionaryChangeType.Added,
                key, key,
                value, value);
            return true;
        }

        Items[key] = value;
        // Every path returns true, so the result never tells whether the key was new.
        return true;
    }

    // 原子移除操作
    public bool TryRemove(TKey key, out TValue value)
    {
        if (Items.TryRemove(key, out value!))
        {
            // Removed events carry default as NewValue and the removed value as OldValue. When the
            // key is absent, value is default and no event fires.
            OnDictionaryChanged(DictionaryChangeType.Removed, key, key, default!, value);
            return true;
        }

        return false;
    }

    // 原子重命名操作
    public bool TryRename(TKey oldKey, TKey newKey)
    {
        // For string keys, renaming "cam1" to "Cam1" removes the entry and re-adds it under the
        // new casing, then raises Renamed. While the entry is out, other threads see it under
        // neither key.
        if (Items.TryRemove(oldKey, out var value))
        {
            // The key change is not atomic. If newKey already exists, the entry goes back under
            // oldKey and nothing is renamed.
            if (!Items.TryAdd(newKey, value))
            {
                // Puts the entry back under oldKey before reporting failure, without an event.
                Items.TryAdd(oldKey, value);
                return false;
            }
            // NewKey and OldKey differ only in Renamed events, and the value is passed as both
            // NewValue and OldValue.
            OnDictionaryChanged(
                DictionaryChangeType.Renamed,
                newKey, oldKey,
                value, value);
            return true;
        }

        return false;
    }

    #endregion

    #region IDictionary<TKey, TValue> 接口实现（保持原子性）

    // 字符串类型的键按忽略大小写查询
    static readonly bool IsStringKey = typeof(TKey) == typeof(string);


    /// <summary>
    /// Delegates to the IDictionary Add of ConcurrentDictionary, which throws ArgumentException on
    /// a duplicate key, and raises no event.
    /// </summary>
    public void Add(TKey key, TValue value) => ((IDictionary<TKey, TValue>)Items).Add(key, value);

    public bool ContainsKey(TKey key)
    {
        // Items ignores case for string keys too, so the indexer, TryGetValue and Remove find
        // the key this finds.
        if (IsStringKey && key is string searchKey)
        {
            // Scans every key, so the cost grows with Count.
            return Items.Keys
                .Any(k => string.Equals(k as string, searchKey, StringComparison.OrdinalIgnoreCase));
        }
        
        return Items.ContainsKey(key);
    }

    /// <summary>
    /// Removes without raising Removed; TryRemove is the notifying form.
    /// </summary>
    public bool Remove(TKey key) => ((IDictionary<TKey, TValue>)Items).Remove(key);

    public bool TryGetValue(TKey key, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out TValue value)
        => Items.TryGetValue(key, out value!);

    public void Add(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Items).Add(item);

    public void Clear()
    {
        // One Removed event per entry is raised with its old value while the entries are still in
        // Items, and only then is everything cleared.
        foreach (var item in Items)
        {
            OnDictionaryChanged(DictionaryChangeType.Removed,
                item.Key, item.Key,
                default!, item.Value);
        }

        Items.Clear();
    }

    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Items).Contains(item);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        => ((ICollection<KeyValuePair<TKey, TValue>>)Items).CopyTo(array, arrayIndex);

    /// <summary>
    /// The pair form removes only when the stored value also matches, again without an event.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Items).Remove(item);

    /// <summary>
    /// Enumerating a ConcurrentDictionary does not throw when other threads change it, and may or
    /// may not reflect those changes.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

    #endregion
}

// 变更事件参数类
public class DictionaryChangedEventArgs<TKey, TValue> : EventArgs
{
    /// <summary>
    /// Values are fixed at construction. For Added, OldValue is default when raised by the indexer
    /// but equals NewValue when raised by TryAdd.
    /// </summary>
    public DictionaryChangeType ChangeType { get; }
    public TKey NewKey { get; }
    public TKey OldKey { get; }
    public TValue NewValue { get; }
    public TValue OldValue { get; }

    public DictionaryChangedEventArgs(
        DictionaryChangeType changeType,
        TKey newKey, TKey oldKey,
        TValue newValue, TValue oldValue)
    {
        ChangeType = changeType;
        NewKey = newKey;
        OldKey = oldKey;
        NewValue = newValue;
        OldValue = oldValue;
    }
}
