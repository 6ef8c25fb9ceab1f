using Newtonsoft.Json;

namespace MyFlowNode
{
    /// <summary>
    /// One node of a flow chart. Text is the step's name, unique in its flow; Description is the
    /// node kind. A handler sets BranchIndex to the link that the run follows next.
    /// </summary>
    public class FlowNode
    {
        public string Text { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        [JsonIgnore] public string BranchIndex { get; set; } = "0";
        [JsonIgnore] public bool Result { get; set; }
        /// <summary>
        /// Skipped: the handler passes the node without running its step.
        /// </summary>
        public bool Break { get; set; }
        public Point Location { get; set; }
        public int BranchCount { get; set; } = 1;
        /// <summary>
        /// Branch index → the Text of the node that follows.
        /// </summary>
        public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Set once the node has run, so that its pass or fail shows.
        /// </summary>
        [JsonIgnore] public bool HasRun { get; set; }
    }
}
