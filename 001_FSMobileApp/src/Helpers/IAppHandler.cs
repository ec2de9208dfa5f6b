/*
 * Platform hook that asks the device to open an app for a URI string, with an asynchronous bool
 * result.
 */
using System;
using System.Threading.Tasks;

namespace FSMobileApp.Helpers
{
    public interface IAppHandler
    {
        Task<bool> LaunchAppAsync(String uri);
    }
}
