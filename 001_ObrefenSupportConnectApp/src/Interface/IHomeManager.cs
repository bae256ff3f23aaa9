/*
 * Contract with one asynchronous call that yields a DecisionTree.
 */
using System.Threading.Tasks;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IHomeManager
    {
        Task<DecisionTree> AddDecisionTrees();
    }
}
