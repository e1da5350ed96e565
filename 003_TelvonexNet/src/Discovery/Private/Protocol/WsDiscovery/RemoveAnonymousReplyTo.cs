/*
 * A WCF client message inspector that removes the WS-Addressing ReplyTo header from outgoing
 * requests when it is anonymous; other messages go out unchanged. It keeps no correlation state,
 * and it does nothing with replies.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

using Telvonex.Core.Logging;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// Class to remove the anonymous reply to in a message header.
    /// </summary>
    public class RemoveAnonymousReplyTo : IClientMessageInspector
    {
        private const string ReplyToNode = "ReplyTo";
        /// <summary>
        /// The WS-Addressing August 2004 namespace; only a ReplyTo header in this namespace is
        /// found and removed.
        /// </summary>
        private const string WSAddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";

        /// <inheritdoc />
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
                request = RemoveAnonymousReplyToString(request);
                // Null is the correlation state that AfterReceiveReply later receives.
                return null;
        }

        /// <inheritdoc />
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        private static Message RemoveAnonymousReplyToString(Message message)
        {
            if (message.Headers.ReplyTo.IsAnonymous)
            {
                // If ReplyTo set to anonymous, remove it
                try
                {
                        // FindHeader returns -1 when the header is absent and throws
                        // MessageHeaderException when more than one matches; in that case every
                        // copy is left in the message.
                        var index = message.Headers.FindHeader(ReplyToNode, WSAddressingNamespace);
                        if (index != -1)
                    {
                        message.Headers.RemoveAt(index);
                    }
                }
                catch (MessageHeaderException)
                {
                        Log.Warn("The header exists multiple times.");
                }
            }

            return message;
        }
    }
}
