/*
 * Posts a feedback request to a base URL and returns a string result.
 */
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IUserFeedback
    {
        Task<string> PostUserFeedback(FeedbackRequest data, string baseUrl);
    }
}
