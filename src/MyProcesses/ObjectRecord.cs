using HalconDotNet;

namespace MyProcesses
{
    /// <summary>
    /// What a step draws over the image: lines of text, each in its colour and place.
    /// </summary>
    public class ObjectRecord : IDisposable
    {
        private readonly List<Tuple<string, string, int, int>> messages = new List<Tuple<string, string, int, int>>();

        public void AddMessage(string text, string color, int row, int column) => messages.Add(Tuple.Create(text, color, row, column));

        public void Display(HWindow window)
        {
            foreach (var msg in messages)
                Alogrithms.TAlgorithm.DispMsg(msg.Item1, window, msg.Item2, msg.Item3, msg.Item4);
        }

        public void Dispose() => messages.Clear();
    }
}
