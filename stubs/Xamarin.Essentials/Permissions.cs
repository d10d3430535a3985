// Stands for Xamarin.Essentials' Permissions: the permissions the app asks for and the answers the phone remembers.
// The static calls and the phone's IPermissions (Phone.PhonePermissions) share this one table, as the phone's
// settings are shared on a real device. Asking the user is the phone's job: it sets Ask.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        static readonly Dictionary<string, PermissionStatus> Answers = new Dictionary<string, PermissionStatus>();

        /// <summary>The phone's prompt: shows the question and returns the user's answer. Set by the phone stand-in.</summary>
        internal static Func<string, Task<string>> Ask { get; set; }

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        /// <summary>The remembered answer; Unknown until the user has been asked.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (Answers)
            {
                return Task.FromResult(Answers.TryGetValue(typeof(TPermission).Name, out var status) ? status : PermissionStatus.Unknown);
            }
        }

        /// <summary>Asks the user unless already granted, and remembers the answer.</summary>
        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var status = await CheckStatusAsync<TPermission>();
            if (status == PermissionStatus.Granted || Ask == null)
            {
                return status;
            }

            var name = typeof(TPermission).Name;
            var answer = (await Ask($"Allow {name}? (y/n)"))?.Trim().ToLowerInvariant();
            status = answer == "y" || answer == "yes" ? PermissionStatus.Granted : PermissionStatus.Denied;
            lock (Answers)
            {
                Answers[name] = status;
            }
            return status;
        }
    }
}
