// Stand-in for the Twilio Chat Android SDK: clients, channels, members and messages held by one in-process service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public static class Application
    {
        /// <summary>
        /// An empty Context object here, unlike Android, where Application.Context is the running
        /// app's context.
        /// </summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Com.Twilio.Chat
{
    public class ErrorInfo
    {
        public ErrorInfo(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }
    }

    public abstract class CallbackListener<T>
    {
        public abstract void OnSuccess(T result);

        public virtual void OnError(ErrorInfo errorInfo)
        {
        }
    }

    public abstract class StatusListener
    {
        public abstract void OnSuccess();

        public virtual void OnError(ErrorInfo errorInfo)
        {
        }
    }

    public class Member
    {
        public Member(string identity)
        {
            Identity = identity;
        }

        public string Identity { get; }
    }

    public class Message
    {
        public Message(string author, string body)
        {
            Author = author;
            MessageBody = body;
        }

        public string Author { get; }

        public string MessageBody { get; }

        public static Options InvokeOptions() => new Options();

        public class Options
        {
            public string Body { get; private set; }

            public Options WithBody(string body)
            {
                Body = body;
                return this;
            }
        }
    }

    public class MemberAddedEventArgs : EventArgs
    {
        public Member Member { get; set; }
    }

    public class MemberDeletedEventArgs : EventArgs
    {
        public Member Member { get; set; }
    }

    public class MemberUpdatedEventArgs : EventArgs
    {
        public Member Member { get; set; }
    }

    public class MessageAddedEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public class MessageDeletedEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public class MessageUpdatedEventArgs : EventArgs
    {
        public Message Message { get; set; }
    }

    public class SynchronizationChangedEventArgs : EventArgs
    {
        public Channel Channel { get; set; }
    }

    /// <summary>
    /// The chat service: its channels, their members and messages. Whoever plays the other side
    /// of a channel (an agent, a bot) uses Join, Leave and Post.
    /// </summary>
    public static class ChatService
    {
        internal class ChannelState
        {
            public string Sid;
            public readonly List<string> Members = new List<string>();
            public readonly List<Message> Messages = new List<Message>();
            public readonly List<Channel> Views = new List<Channel>();
        }

        internal static readonly object Gate = new object();
        static readonly List<ChannelState> channels = new List<ChannelState>();

        /// <summary>
        /// The sid of the channel created last, or null.
        /// </summary>
        public static string LastChannelSid
        {
            get
            {
                lock (Gate)
                {
                    return channels.LastOrDefault()?.Sid;
                }
            }
        }

        public static IReadOnlyList<string> MembersOf(string channelSid)
        {
            lock (Gate)
            {
                return Find(channelSid)?.Members.ToList() ?? new List<string>();
            }
        }

        public static IReadOnlyList<Message> MessagesOf(string channelSid)
        {
            lock (Gate)
            {
                return Find(channelSid)?.Messages.ToList() ?? new List<Message>();
            }
        }

        /// <summary>
        /// Adds the identity to the channel's members; every client on the channel hears of it.
        /// </summary>
        public static bool Join(string channelSid, string identity)
        {
            lock (Gate)
            {
                var channel = Find(channelSid);
                if (channel == null || channel.Members.Contains(identity))
                {
                    return false;
                }
                channel.Members.Add(identity);
                foreach (var view in channel.Views.ToList())
                {
                    view.Deliver(v => v.RaiseMemberAdded(new Member(identity)));
                }
                return true;
            }
        }

        public static bool Leave(string channelSid, string identity)
        {
            lock (Gate)
            {
                var channel = Find(channelSid);
                if (channel == null || !channel.Members.Remove(identity))
                {
                    return false;
                }
                foreach (var view in channel.Views.ToList())
                {
                    view.Deliver(v => v.RaiseMemberDeleted(new Member(identity)));
                }
                return true;
            }
        }

        /// <summary>
        /// Adds the message to the channel; every client on the channel gets it, its sender's own included.
        /// </summary>
        public static Message Post(string channelSid, string author, string body)
        {
            lock (Gate)
            {
                var channel = Find(channelSid);
                if (channel == null)
                {
                    return null;
                }
                var message = new Message(author, body);
                channel.Messages.Add(message);
                foreach (var view in channel.Views.ToList())
                {
                    view.Deliver(v => v.RaiseMessageAdded(message));
                }
                return message;
            }
        }

        internal static ChannelState Create()
        {
            lock (Gate)
            {
                var channel = new ChannelState { Sid = "CH" + Guid.NewGuid().ToString("N") };
                channels.Add(channel);
                return channel;
            }
        }

        internal static ChannelState Find(string channelSid) => channels.FirstOrDefault(c => c.Sid == channelSid);
    }

    public class ChatClient
    {
        readonly SynchronizationContext context;

        ChatClient(string identity, SynchronizationContext context)
        {
            Identity = identity;
            this.context = context;
            Channels = new Channels(this);
        }

        public string Identity { get; }

        public Channels Channels { get; }

        /// <summary>
        /// Nothing in this stub raises TokenAboutToExpire or TokenExpired, unlike the SDK, which
        /// raises them as the client's token nears and then passes its expiry.
        /// </summary>
        public event EventHandler TokenAboutToExpire;

        public event EventHandler TokenExpired;

        /// <summary>
        /// A client for the identity the access token grants; a token without one is refused.
        /// Callbacks come on the creating thread's synchronization context, as the SDK's come on
        /// the main thread.
        /// </summary>
        public static void Create(Android.Content.Context context, string token, ClientProperties properties, CallbackListener<ChatClient> listener)
        {
            var synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
            // Only the payload's grants.identity is read here; the token's signature and expiry
            // are never checked and no service is contacted, unlike Twilio, whose service rejects
            // a forged or expired token.
            var identity = IdentityOf(token);
            if (string.IsNullOrEmpty(identity))
            {
                synchronizationContext.Post(_ => listener.OnError(new ErrorInfo(20101, "Invalid access token")), null);
                return;
            }
            var client = new ChatClient(identity, synchronizationContext);
            client.Post(() => listener.OnSuccess(client));
        }

        public void UpdateToken(string token, StatusListener listener)
        {
            if (IdentityOf(token) == Identity)
            {
                Post(listener.OnSuccess);
            }
            else
            {
                Post(() => listener.OnError(new ErrorInfo(20101, "Invalid access token")));
            }
        }

        /// <summary>
        /// Stops the client's events.
        /// </summary>
        public void RemoveListener()
        {
            TokenAboutToExpire = null;
            TokenExpired = null;
        }

        internal void Post(Action action) => context.Post(_ => action(), null);

        /// <summary>
        /// The identity in the grants of a JWT access token.
        /// </summary>
        static string IdentityOf(string token)
        {
            try
            {
                var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["grants"]?["identity"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public class ClientProperties
        {
            public class Builder
            {
                /// <summary>
                /// The builder takes no settings and the properties it makes carry none; Create
                /// ignores them as well as its Context argument, unlike the SDK, whose client
                /// properties configure the client.
                /// </summary>
                public ClientProperties CreateProperties() => new ClientProperties();
            }
        }
    }

    public class Channels
    {
        readonly ChatClient client;

        internal Channels(ChatClient client)
        {
            this.client = client;
        }

        public void CreateChannel(string friendlyName, Channel.ChannelType type, CallbackListener<Channel> listener)
        {
            // The friendly name and type are ignored here: the channel gets only a generated sid,
            // unlike the SDK, which stores both on the channel it creates.
            var channel = new Channel(client, ChatService.Create());
            client.Post(() => listener.OnSuccess(channel));
        }
    }

    /// <summary>
    /// One client's view of a channel.
    /// </summary>
    public class Channel
    {
        readonly ChatClient client;
        readonly ChatService.ChannelState state;

        internal Channel(ChatClient client, ChatService.ChannelState state)
        {
            this.client = client;
            this.state = state;
            Members = new Members(state);
            Messages = new Messages(this);
            lock (ChatService.Gate)
            {
                state.Views.Add(this);
            }
        }

        public enum ChannelType
        {
            Public,
            Private
        }

        public enum ChannelSynchronizationStatus
        {
            None,
            Identifier,
            Metadata,
            All
        }

        public string Sid => state.Sid;

        public ChannelSynchronizationStatus SynchronizationStatus { get; private set; } = ChannelSynchronizationStatus.Metadata;

        public Members Members { get; }

        public Messages Messages { get; }

        internal ChatClient Client => client;

        public event EventHandler<MemberAddedEventArgs> MemberAdded;
        public event EventHandler<MemberDeletedEventArgs> MemberDeleted;
        public event EventHandler<MemberUpdatedEventArgs> MemberUpdated;
        public event EventHandler<MessageAddedEventArgs> MessageAdded;
        public event EventHandler<MessageDeletedEventArgs> MessageDeleted;
        public event EventHandler<MessageUpdatedEventArgs> MessageUpdated;
        public event EventHandler<SynchronizationChangedEventArgs> SynchronizationChanged;

        /// <summary>
        /// The client's identity joins the channel; the channel is then fully synchronized.
        /// </summary>
        public void Join(StatusListener listener)
        {
            if (ChatService.Join(Sid, client.Identity))
            {
                client.Post(listener.OnSuccess);
                Deliver(c =>
                {
                    c.SynchronizationStatus = ChannelSynchronizationStatus.All;
                    c.SynchronizationChanged?.Invoke(c, new SynchronizationChangedEventArgs { Channel = c });
                });
            }
            else
            {
                client.Post(() => listener.OnError(new ErrorInfo(50404, "Member already exists or channel not found")));
            }
        }

        public void RemoveAllListeners()
        {
            MemberAdded = null;
            MemberDeleted = null;
            MemberUpdated = null;
            MessageAdded = null;
            MessageDeleted = null;
            MessageUpdated = null;
            SynchronizationChanged = null;
            lock (ChatService.Gate)
            {
                state.Views.Remove(this);
            }
        }

        internal void Deliver(Action<Channel> raise) => client.Post(() => raise(this));

        internal void RaiseMemberAdded(Member member) => MemberAdded?.Invoke(this, new MemberAddedEventArgs { Member = member });

        internal void RaiseMemberDeleted(Member member) => MemberDeleted?.Invoke(this, new MemberDeletedEventArgs { Member = member });

        internal void RaiseMessageAdded(Message message) => MessageAdded?.Invoke(this, new MessageAddedEventArgs { Message = message });
    }

    public class Members
    {
        readonly ChatService.ChannelState state;

        internal Members(ChatService.ChannelState state)
        {
            this.state = state;
        }

        public IList<Member> MembersList
        {
            get
            {
                lock (ChatService.Gate)
                {
                    return state.Members.Select(identity => new Member(identity)).ToList();
                }
            }
        }
    }

    public class Messages
    {
        readonly Channel channel;

        internal Messages(Channel channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// Sends as the client's identity; only a member of the channel may send.
        /// </summary>
        public void SendMessage(Message.Options options, CallbackListener<Message> listener)
        {
            if (!ChatService.MembersOf(channel.Sid).Contains(channel.Client.Identity))
            {
                channel.Client.Post(() => listener.OnError(new ErrorInfo(50400, "User not member of channel")));
                return;
            }
            var message = ChatService.Post(channel.Sid, channel.Client.Identity, options.Body);
            channel.Client.Post(() => listener.OnSuccess(message));
        }
    }
}
