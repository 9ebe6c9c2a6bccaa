/*
 * Runs online activation against the local activation server from ActivationServer.Start on a free
 * loopback port. TestActivationUrlResolver.Url is static because the factory creates the resolver
 * itself, so each test sets the URL first. Disposing the listener at the end of the using block
 * stops the server. The same client, called afterwards, shows the result when nothing answers.
 */
using System.Net;
using System.Net.Sockets;
using BravaTor;
using BravaTor.DTO;
using BravaTor.Interfaces;
using Xunit;

public class TestActivationUrlResolver : IOnlineActivationUrlResolver
{
    public static string Url;

    public string Resolve() => Url;
}

public class OnlineActivationTests
{
    private static string FreeLoopbackUrl()
    {
        // Port 0 makes the system pick a free port. The socket is stopped straight away so that
        // the HTTP listener can bind that port.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    [Fact]
    public void ActivateReturnsTheServersRefusalAndFailureWithNoServer()
    {
        TestActivationUrlResolver.Url = FreeLoopbackUrl();
        var onlineActivation = LicenseManagerFactory.GetOnlineActivationInstance<TestActivationUrlResolver>();
        var context = new OnlineActivationContext { ProductKey = "1111 2222 3333 4444", SerialNumber = "0710 BACF EB6A 879F 39B3 8741 60F5 28EC", IpAddress = "127.0.0.1" };

        using (ActivationServer.Start(TestActivationUrlResolver.Url))
        {
            var refused = onlineActivation.Activate(context);
            Assert.Equal(ActivationStatus.Failure, refused.Status);
            Assert.Null(refused.ActivationKey);
            Assert.False(string.IsNullOrEmpty(refused.Message));

            // With the serial number missing, the server answers NotValid, and its message is
            // passed through unchanged.
            var notValid = onlineActivation.Activate(new OnlineActivationContext { ProductKey = context.ProductKey });
            Assert.Equal(ActivationStatus.NotValid, notValid.Status);
            Assert.Equal("Product key or serial number is missing.", notValid.Message);
        }

        // With the listener disposed, the request fails. The result is Failure with a null
        // message, not a server message.
        var noServer = onlineActivation.Activate(context);
        Assert.Equal(ActivationStatus.Failure, noServer.Status);
        Assert.Null(noServer.Message);
    }

    [Fact]
    public void UpgradeWT3LicenseFailsOnTheServersAnswer()
    {
        TestActivationUrlResolver.Url = FreeLoopbackUrl();
        var onlineActivation = LicenseManagerFactory.GetOnlineActivationInstance<TestActivationUrlResolver>();
        string newProductKey = null;

        using (ActivationServer.Start(TestActivationUrlResolver.Url))
        {
            // The server answers status 1 with no product key. The client turns this into Failure
            // with its own message and leaves the ref argument null.
            var result = onlineActivation.UpgradeWT3License(new UpgradeWizTeach3LicenseContext { Email = "user@example.com", WT3Key = "WT3-KEY" }, ref newProductKey);

            Assert.Equal(ActivationStatus.Failure, result.Status);
            Assert.Equal("WT3 upgrade failed", result.Message);
            Assert.Null(newProductKey);
        }
    }
}
