// The phone's permission prompts (Xamarin.Essentials.Interfaces.IPermissions): a request asks the user
// "Allow <permission>? (y/n)" on the phone's console unless already granted; the answer is remembered for later
// checks. The answers live in Xamarin.Essentials.Permissions, so the core's static calls see the same ones.
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhonePermissions : IPermissions
    {
        public PhonePermissions()
        {
            Permissions.Ask = PhoneConsole.Ask;
        }

        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Permissions.CheckStatusAsync<TPermission>();

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Permissions.RequestAsync<TPermission>();
    }
}
