namespace MyFlowNode
{
    public enum EArrtibuteType
    {
        Basic,
        Logic
    }

    /// <summary>
    /// Marks a flow context's method as a node kind: Name is shown in the palette under Group,
    /// and Description is the kind that a node stores and that finds this method when it runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NodeAttribute : Attribute
    {
        public string Name { get; }
        public string Group { get; }
        public EArrtibuteType Type { get; }
        public string Description { get; }

        public NodeAttribute(string name, string group, EArrtibuteType type, string description)
        {
            Name = name;
            Group = group;
            Type = type;
            Description = description;
        }
    }
}
