/*
 * Contract for activating a key online, and for upgrading a WT3 license that returns its new
 * product key through a ref argument.
 */
namespace BravaTor.Interfaces
{
    using DTO;

    public interface IOnlineActivation
    {
        OnlineActivationResult Activate(OnlineActivationContext context);

        OnlineActivationResult UpgradeWT3License(UpgradeWizTeach3LicenseContext context, ref string newProductKey);
    }
}
