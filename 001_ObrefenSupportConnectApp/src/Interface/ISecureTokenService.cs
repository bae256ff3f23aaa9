/*
 * Contract with one asynchronous call that returns an access token string.
 */
using System.Threading.Tasks;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ISecureTokenService
    {
        Task<string> GetAccessToken();
    }
}
