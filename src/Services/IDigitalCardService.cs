/*
 * Platform abstraction for card features: device and NFC checks, registering an async
 * string-producing function and a completion callback, and opening NFC settings.
 */
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Services
{
    public interface IDigitalCardService
    {
        bool DeviceSupported();

        bool NfcEnabled();

        void SendCardFunction(Func<Task<string>> function);

        void CommunicationCompletedAction(Action action);

        void OpenNfcSettings();
    }
}
