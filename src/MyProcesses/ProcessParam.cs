using System.Collections;

namespace MyProcesses
{
    /// <summary>
    /// One named value of a step's inputs or outputs.
    /// </summary>
    public class ProcessParam
    {
        public string Name { get; set; } = string.Empty;
        public object Value { get; set; }
    }

    /// <summary>
    /// Named values kept in the order they were added. Reading a missing name gives null; writing
    /// a missing name adds it.
    /// </summary>
    public class ProcessParamCollection : IEnumerable<ProcessParam>
    {
        public List<ProcessParam> Items { get; set; } = new List<ProcessParam>();

        public ProcessParamCollection()
        {
        }

        /// <summary>
        /// Used when the collection is read back from JSON.
        /// </summary>
        public ProcessParamCollection(IEnumerable<ProcessParam> items)
        {
            Items = items.ToList();
        }

        public int Count => Items.Count;

        public object this[string name]
        {
            get => Items.FirstOrDefault(p => p.Name == name)?.Value;
            set
            {
                var param = Items.FirstOrDefault(p => p.Name == name);
                if (param == null) Items.Add(new ProcessParam { Name = name, Value = value });
                else param.Value = value;
            }
        }

        public bool Contains(string name) => Items.Any(p => p.Name == name);

        /// <summary>
        /// A name already present keeps its place and takes the new value.
        /// </summary>
        public void Add(string name, object value) => this[name] = value;

        public bool Remove(string name) => Items.RemoveAll(p => p.Name == name) > 0;

        public IEnumerator<ProcessParam> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}
