/*
 * Contract returning product information as a string, with or without a key.
 */
using System.Threading.Tasks;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IProductInfo
    {
        Task<string> ProductInfo();
        Task<string> ProductInfo(string keyIn);
    }
}
