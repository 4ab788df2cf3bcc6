// Stand-in for the update server that VersionChecker downloads the current version text from:
// it serves one text over HTTP on 127.0.0.1, on a port the system picks.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Answers every connection with 200 and the version text, whatever path or method was asked, then
/// closes it.
/// </summary>
public class UpdateServer
{
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    readonly string version;

    public UpdateServer(string version)
    {
        this.version = version;
        listener.Start();
        _ = Serve();
    }

    public string url => $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/version.txt";

    async Task Serve()
    {
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            try
            {
                var stream = client.GetStream();
                var request = "";
                var buffer = new byte[1024];
                while (!request.Contains("\r\n\r\n"))
                {
                    int n = await stream.ReadAsync(buffer);
                    if (n == 0) break;
                    request += Encoding.ASCII.GetString(buffer, 0, n);
                }
                var body = Encoding.UTF8.GetBytes(version);
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                await stream.WriteAsync(body);
            }
            catch (IOException) { }
        }
    }
}
