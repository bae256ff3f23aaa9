/*
 * Contract that maps a raw MessageResponse to a typed IAgentResponse.
 */
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IResponseFactory
    {
        IAgentResponse GetAgentResponse(MessageResponse messageResponse);
    }
}
