using System.Collections;

namespace MyProcesses
{
    public class ProcessParams
    {
        public ProcessParamCollection Inputs = new ProcessParamCollection();
        public ProcessParamCollection Outputs = new ProcessParamCollection();
        public Fixture Fixture = new Fixture();

        /// <summary>
        /// Text of a value for CSV cells, file names and the editors: null gives "", a list gives
        /// its items joined by ",".
        /// </summary>
        public static string ConvertToString(object obj)
        {
            if (obj == null) return string.Empty;
            if (obj is string str) return str;
            if (obj is IEnumerable list) return string.Join(",", list.Cast<object>().Select(ConvertToString));
            return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A coordinate frame that a step found, handed on to later steps by the mappings so that they
    /// work relative to the part. The algorithm steps that fill it are not part of this source.
    /// </summary>
    public class Fixture
    {
    }
}
