/*
 * Forwards Get, Resolve and Register straight to the static Xamarin.Forms DependencyService.
 * Register is reachable only through this concrete type, because IDependencyService declares just
 * Get and Resolve.
 */
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Interface;

namespace Obrefen.Support.ConnectApp.Helpers
{
    public class DependencyServiceWrapper : IDependencyService
    {
        public T Get<T>() where T : class
        {
            return DependencyService.Get<T>();
        }

        public T Resolve<T>() where T : class
        {
            return DependencyService.Resolve<T>();
        }

        public void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            DependencyService.Register<T, TImpl>();
        }
    }
}
