/*
 * Sends SendText through a communicator looked up by name in a dictionary handed in by the
 * constructor, then waits up to Timeout milliseconds for the next message it receives and stores
 * that as the Reply output. The handler is attached before sending and removed in finally, so it
 * is detached on success, failure and timeout alike.
 */
using MyCommunicators;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace MyProcesses.Communicators
{
    /// <summary>
    /// The 通讯测试 step: sends SendText through the communicator named CommunicatorName and waits
    /// up to Timeout ms for the next message received, which becomes the output Reply.
    /// </summary>
    public class CommunicatorConfig : IProcess
    {
        public string CommunicatorName = string.Empty;
        public string SendText = string.Empty;
        public int Timeout = 3000;
        /// <summary>
        /// Not written to the step's JSON; the caller's dictionary is used as given.
        /// </summary>
        [JsonIgnore] public ConcurrentDictionary<string, BaseCommunicator> dicCommunicators;

        public CommunicatorConfig(ConcurrentDictionary<string, BaseCommunicator> dicCommunicators)
        {
            this.dicCommunicators = dicCommunicators;
            Params.Outputs.Add("Reply", string.Empty);
        }

        public override bool Run()
        {
            Result = false;
            Msg = string.Empty;
            // Cleared first so a failed run leaves Reply empty rather than showing the previous
            // reply.
            Params.Outputs["Reply"] = string.Empty;
            if (dicCommunicators == null || !dicCommunicators.TryGetValue(CommunicatorName, out var communicator) || communicator == null)
            {
                Msg = $"通讯[{CommunicatorName}]不存在";
                return false;
            }
            var reply = new TaskCompletionSource<string>();
            // TrySetResult keeps the first message only; later messages during the wait are
            // ignored instead of throwing.
            Action<string> received = message => reply.TrySetResult(message);
            // Subscribed before sending, so a fast reply is not missed.
            communicator.MessageReceived += received;
            try
            {
                if (!communicator.SendMessage(SendText))
                {
                    Msg = $"通讯[{CommunicatorName}]发送失败," + communicator.Msg;
                    return false;
                }
                // Blocks the calling thread; with the default 3000 it gives up after three
                // seconds.
                if (!reply.Task.Wait(Timeout))
                {
                    Msg = "等待回复超时";
                    return false;
                }
            }
            finally
            {
                communicator.MessageReceived -= received;
            }
            Params.Outputs["Reply"] = reply.Task.Result;
            Result = true;
            return true;
        }
    }
}
