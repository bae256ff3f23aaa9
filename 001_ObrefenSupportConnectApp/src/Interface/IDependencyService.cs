/*
 * Service lookup abstraction offering Get and Resolve for reference types only.
 */
namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IDependencyService
    {
        T Get<T>() where T : class;

        T Resolve<T>() where T : class;
    }
}
