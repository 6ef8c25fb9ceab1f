using HalconDotNet;

namespace MyProcesses
{
    /// <summary>
    /// What a step draws over the image: objects and text, each in its colour.
    /// </summary>
    public class ObjectRecord : IDisposable
    {
        private readonly List<Tuple<HObject, string>> objects = new List<Tuple<HObject, string>>();
        private readonly List<Tuple<string, string, int, int>> messages = new List<Tuple<string, string, int, int>>();

        public void AddObject(HObject obj, string color) => objects.Add(Tuple.Create(obj, color));

        public void AddMessage(string text, string color, int row, int column) => messages.Add(Tuple.Create(text, color, row, column));

        public void Display(HWindow window)
        {
            foreach (var obj in objects)
            {
                if (obj.Item1 == null || !obj.Item1.IsInitialized()) continue;
                HOperatorSet.SetColor(window, obj.Item2);
                HOperatorSet.DispObj(obj.Item1, window);
            }
            foreach (var msg in messages)
                Alogrithms.TAlgorithm.DispMsg(msg.Item1, window, msg.Item2, msg.Item3, msg.Item4);
        }

        public void Dispose()
        {
            foreach (var obj in objects) obj.Item1?.Dispose();
            objects.Clear();
            messages.Clear();
        }
    }
}
