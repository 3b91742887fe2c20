using WeldaDor.OnPremLicenseInterop.Handler.OnPremLicenseApiRequestHandler;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WeldaDor.OnPremLicenseInterop
{
    /// <summary>
    /// The dual interface lets both early-bound vtable callers and late-bound IDispatch callers
    /// reach these four methods, and the fixed GUID keeps the interface identity stable across
    /// builds.
    /// </summary>
    [ComVisible(true)]
    [Guid("A8A2DA77-A5E5-4BBF-ABF5-6D977F16A370")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComClass
    {
        string GetStatusFromLicense(string licenseNumber);
        bool UploadLicenseFile(string filePath, string licenseNumber, string licenseId, string debitornumber);
        string GetDownloadLicenseFile(string licenseNumber, string filePath);
        bool UpdateDeliveredStatus(string licenseNumber);
    }


    [ComVisible(true)]
    [Guid("12345678-1234-1234-1234-1234567890AD")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ComClass : IComClass
    {
        public string GetStatusFromLicense(string licenseNumber)
        {
            return OnPremLicenseApiRequestHandler.GetStatusRequest(licenseNumber).GetAwaiter().GetResult();
        }

        public bool UploadLicenseFile(string filePath, string licenseNumber, string licenseId, string debitornumber)
        {
            return OnPremLicenseApiRequestHandler.UploadFile(filePath, licenseNumber, licenseId, debitornumber).GetAwaiter().GetResult();
        }

        public string GetDownloadLicenseFile(string licenseNumber, string savePath)
        {
            return OnPremLicenseApiRequestHandler.DownloadLicFile(licenseNumber, savePath).GetAwaiter().GetResult();
        }

        public bool UpdateDeliveredStatus(string licenseNumber)
        {
            return OnPremLicenseApiRequestHandler.Update(licenseNumber).GetAwaiter().GetResult();
        }
    }
}
