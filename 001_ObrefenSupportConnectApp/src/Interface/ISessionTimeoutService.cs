/*
 * Contract with one asynchronous call that loads session timeout data as SessionTimeout.
 */
using Obrefen.Support.ConnectApp.Models;
using System.Threading.Tasks;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ISessionTimeoutService
    {
        Task<SessionTimeout> GetSessionTimeoutData();
    }
}
