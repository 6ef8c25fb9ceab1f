using MyCommunicators;
using System.Collections.Concurrent;

namespace MyProcesses.Communicators
{
    // TODO(issue 6): the 通讯测试 step.
    public class CommunicatorConfig : IProcess
    {
        public CommunicatorConfig(ConcurrentDictionary<string, BaseCommunicator> dicCommunicators)
        {
        }

        public override bool Run() => throw new NotImplementedException();
    }
}
