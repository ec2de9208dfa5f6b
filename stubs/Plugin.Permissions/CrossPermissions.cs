// Stand-in for the Plugin.Permissions package, written from this app's calls.
// The headless host has no permission prompts: every check and request answers Granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new GrantAllPermissions();

        sealed class GrantAllPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
                => Task.FromResult(PermissionStatus.Granted);

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
                => Task.FromResult(PermissionStatus.Granted);

            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
                => Task.FromResult(PermissionStatus.Granted);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
                => Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

            public void OpenAppSettings() => Console.WriteLine("[Permissions] OpenAppSettings (no settings screen here)");
        }
    }

    public abstract class BasePermission { }
    public class CameraPermission : BasePermission { }
    public class PhotosPermission : BasePermission { }
    public class StoragePermission : BasePermission { }
}

namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        void OpenAppSettings();
    }

    /// <summary>
    /// The package's Permission enum also lists calendar, contacts, location, storage and others;
    /// this one has only Camera.
    /// </summary>
    public enum Permission { Camera }

    /// <summary>
    /// The package's status enum also has Disabled, Restricted and Unknown; this one has only
    /// Denied and Granted.
    /// </summary>
    public enum PermissionStatus { Denied, Granted }
}
