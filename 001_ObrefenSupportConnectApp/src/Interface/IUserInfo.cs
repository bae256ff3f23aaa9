/*
 * Handles user information against a base URL: posting to the virtual agent, fetching info as a
 * string, and validating a product serial number and override text.
 */
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IUserInfo
    {
        Task<UserInfoRes> PostUserInfoToVirtualAgent(UserInfo userInfo, string baseUrl);
        Task<string> GetUserInfo(string baseUrl);
        UserInfo UserInfo { get; set; }
        Task<bool> IsValidSnowProductSrlNo(string productSrlNo, string baseUrl);

        Task<OverrideValidationResp> IsValidOverrideText(string overrideText, string baseUrl);
    }
}
