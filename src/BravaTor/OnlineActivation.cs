/*
 * Calls the online activation web service over REST with JSON bodies. Activate posts a product
 * key, serial number and IP address and maps the reply onto an OnlineActivationResult, reporting
 * Failure when the call errors or returns no data. UpgradeWT3License posts an email and old key to
 * an upgrade endpoint, builds a serial number for the returned product key through
 * LicenseManagerFactory with HddSerialNumberUniqueKeyGenerator, runs Activate with it, and hands
 * the new key back through the ref argument. Each call resolves the URL again and builds its own
 * RestClient, so calls share no state.
 */
namespace BravaTor
{
    using System;
    using BravaTor.DTO;
    using BravaTor.Interfaces;
    using RestSharp;

    public class OnlineActivation : IOnlineActivation
    {
        /// <summary>
        /// Supplies the service base URL; it is resolved again on every call, not cached.
        /// </summary>
        private readonly IOnlineActivationUrlResolver _onlineActivationUrlResolver;

        public OnlineActivation(IOnlineActivationUrlResolver onlineActivationUrlResolver)
        {
            _onlineActivationUrlResolver = onlineActivationUrlResolver;
        }

        public OnlineActivationResult Activate(OnlineActivationContext context)
        {
            // The resolved string must be an absolute URI, since new Uri(url) throws on anything
            // else.
            var url = _onlineActivationUrlResolver.Resolve();
            var restClient = new RestClient
                                 {
                                     BaseUrl = new Uri(url)
                                 };

            // The path is relative to the base URL; the JSON request format makes AddBody
            // serialise the body object as JSON.
            var request = new RestRequest("api/activation/activate", Method.POST)
            {
                RequestFormat = DataFormat.Json
            };

            var json = new ActivateJson
                            {
                                productKey = context.ProductKey, 
                                serialNumber = context.SerialNumber,
                                ipAddress = context.IpAddress
                            };

            request.AddBody(json);

            // Execute<T> deserialises the reply into ActivationResult and reports transport
            // failures through ResponseStatus instead of throwing.
            var response = restClient.Execute<ActivationResult>(request);

            var output = new OnlineActivationResult();

            // ResponseStatus describes the transport outcome, not the HTTP status, so any reply
            // that deserialises is copied through with the status the server sent.
            if (response.ResponseStatus != ResponseStatus.Error && response.Data != null)
            {
                output.ActivationKey = response.Data.activationKey;
                output.Message = response.Data.message;
                output.Status = response.Data.status;    
            }
            else
            {
                // With no usable reply only Status is set; ActivationKey and Message stay null.
                output.Status = ActivationStatus.Failure;         
            }

            return output;
        }

        /// <summary>
        /// The ref argument is written only when the whole flow reaches the final Activate call.
        /// </summary>
        public OnlineActivationResult UpgradeWT3License(UpgradeWizTeach3LicenseContext context, ref string newProductKey)
        {
            var url = _onlineActivationUrlResolver.Resolve();
            var restClient = new RestClient { BaseUrl = new Uri(url) };

            var request = new RestRequest("api/wizteach/licenseupgrade", Method.POST) { RequestFormat = DataFormat.Json };

            // firstName and lastName in UpgradeWT3LicenseJson are left unset here.
            var json = new UpgradeWT3LicenseJson
                           {
                               email = context.Email,
                               key1 = context.WT3Key
                           };

            request.AddBody(json);

            var response = restClient.Execute<WT3LicenseUpgradeResult>(request);

            // A reply status of 1 is returned as a failure result before any serial number is
            // made.
            if (response != null && response.Data.status == 1)
            {
                return new OnlineActivationResult
                           {
                               ActivationKey = null,
                               Message = "WT3 upgrade failed",
                               Status = ActivationStatus.Failure
                           };
            }


            // The serial number takes its unique part from HddSerialNumberUniqueKeyGenerator,
            // obtained through the factory.
            var serialNumberGenerator = LicenseManagerFactory.GetSerialNumberInstance<HddSerialNumberUniqueKeyGenerator>();
            var serialNumber = serialNumberGenerator.GenerateSerialNumber(response.Data.productKey);

            // A missing or blank serial number stops the upgrade before any activation request is
            // sent.
            if (serialNumber == null || string.IsNullOrEmpty(serialNumber.SerialNumberKey.Trim()))
            {
                 return new OnlineActivationResult
                 {
                     ActivationKey = null,
                     Message = "WT3 upgrade failed",
                     Status = ActivationStatus.Failure
                 };  
            }

            // Activates the returned product key with the new serial number; IpAddress is left
            // unset here.
            var output = Activate(new OnlineActivationContext
                                         {
                                             SerialNumber = serialNumber.SerialNumberKey,
                                             ProductKey = response.Data.productKey
                                         });

            // Written after activation whatever status Activate reported; the early returns above
            // leave the caller's value unchanged.
            newProductKey = response.Data.productKey;

            return output;
        }

        /// <summary>
        /// Body of the activate request; the lower-case property names become the JSON field names.
        /// </summary>
        private class ActivateJson
        {
            public string productKey { get; set; }
            public string serialNumber { get; set; }
            public string ipAddress { get; set; }
        }

        /// <summary>
        /// Shape of the activate reply; status is read straight into ActivationStatus.
        /// </summary>
        private class ActivationResult
        {
            public string activationKey { get; set; }
            public string message { get; set; }
            public ActivationStatus status { get; set; }
        }

        private class UpgradeWT3LicenseJson
        {
            public string email { get; set; }
            public string key1 { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
        }

        /// <summary>
        /// Upgrade reply: an integer status compared with 1 above, and the new product key.
        /// </summary>
        private class WT3LicenseUpgradeResult
        {
            public int status { get; set; }
            public string productKey { get; set; }
        }
    }
}
