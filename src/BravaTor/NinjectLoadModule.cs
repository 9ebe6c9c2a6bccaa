/*
 * Registers each interface with its implementation for Ninject. With no scope given, bindings are
 * transient, so each resolved LicenseManager receives its own LicenseMerger and that merger's
 * state.
 */
using Ninject.Modules;
using BravaTor.Interfaces;

namespace BravaTor
{
    public class NinjectLoadModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IActivationCode>().To<ActivationCode>();
            Bind<ICheckSum>().To<CheckSum>();
            Bind<ICipherResolver>().To<CipherResolver>();
            Bind<IEncryption>().To<Encryption>();
            Bind<ILicenseMerger>().To<LicenseMerger>();
            Bind<IProductKey>().To<ProductKey>();
            Bind<IProductKeyFormatter>().To<ProductKeyFormatter>();
            Bind<ISerialNumber>().To<SerialNumber>();
            Bind<ILicenseManager>().To<LicenseManager>();
            Bind<IOnlineActivation>().To<OnlineActivation>();
        }
    }
}
