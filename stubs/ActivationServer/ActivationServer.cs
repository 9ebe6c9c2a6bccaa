// Stand-in for the online activation server, which can't be had here. It stands in for a licence server, so it
// always refuses: api/activation/activate answers NotValid where the product key or serial number is missing and
// Failure otherwise, never with an activation key; api/wizteach/licenseupgrade answers a failed upgrade (status 1).
// Start: dotnet run --project stubs/ActivationServer -- http://127.0.0.1:5080/
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public static class ActivationServer
{
    private const int NotValid = 4;
    private const int Failure = 2;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
        Console.WriteLine("Activation server stand-in listening; press Ctrl+C to stop.");
        Task.Delay(-1).Wait();
    }

    public static HttpListener Start(string url)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                Answer(listener.GetContext());
            }
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context)
    {
        object answer = null;
        switch (context.Request.Url.AbsolutePath)
        {
            case "/api/activation/activate":
                var body = ReadBody(context.Request);
                answer = string.IsNullOrWhiteSpace(Field(body, "productKey")) || string.IsNullOrWhiteSpace(Field(body, "serialNumber"))
                    ? new { activationKey = (string)null, message = "Product key or serial number is missing.", status = NotValid }
                    : new { activationKey = (string)null, message = "Activation refused: this server issues no activation keys.", status = Failure };
                break;
            case "/api/wizteach/licenseupgrade":
                ReadBody(context.Request);
                answer = new { status = 1, productKey = (string)null };
                break;
        }

        context.Response.StatusCode = answer == null ? 404 : 200;
        context.Response.ContentType = "application/json";
        var bytes = Encoding.UTF8.GetBytes(answer == null ? "{}" : JsonSerializer.Serialize(answer));
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private static JsonElement ReadBody(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var text = reader.ReadToEnd();
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    private static string Field(JsonElement body, string name)
    {
        return body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
