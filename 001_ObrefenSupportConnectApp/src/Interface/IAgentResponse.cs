/*
 * Common shape of parsed agent replies: sender, message type, and a Create step that
 * ResponseFactory calls.
 */
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IAgentResponse
    {
        string From { get; }

        ResponseType MessageType { get; }

        void Create();
    }
}
