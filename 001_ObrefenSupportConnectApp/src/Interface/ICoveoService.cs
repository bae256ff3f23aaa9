/*
 * Contract for asynchronously reporting an article click or an article view to Coveo, each
 * returning a CoveoResponse.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Obrefen.Support.ConnectApp.Message.Response;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface ICoveoService
    {
        Task<CoveoResponse> SubmitArticleClick(ArticleListAction articalListAction);
        Task<CoveoResponse> SubmitArticleView(CoveoViewRequest coveoViewRequest);
    }
}
