// Stand-in for MVTec HALCON's HalconDotNet (not served): a tuple of control values.
namespace HalconDotNet
{
    public class HTuple
    {
        private readonly object[] values;

        public HTuple(params object[] values)
        {
            this.values = values ?? new object[0];
        }

        public int Length => values.Length;

        /// <summary>
        /// The first value as an integer; an empty tuple throws, as HALCON's own tuple does.
        /// </summary>
        public int I
        {
            get
            {
                if (values.Length == 0) throw new InvalidOperationException("HTuple is empty");
                return Convert.ToInt32(values[0]);
            }
        }

        public HTuple TupleInt() => new HTuple(values.Select(v => (object)Convert.ToInt32(v)).ToArray());

        public static implicit operator int(HTuple t) => t.I;

        public override string ToString() => string.Join(",", values);
    }
}
