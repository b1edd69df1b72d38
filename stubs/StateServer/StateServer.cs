// Stand-in for the game's state server and proxy-list service (plain HTTP on this machine): not the real servers.
// GET /{stack}/state/ answers {"version": Version, "status": Status}; GET /proxies/ answers the proxy list.
using System;
using System.Net;
using System.Text;
using System.Threading;

public static class StateServer
{
    static HttpListener listener;

    /// <summary>The game version the server requires (a setting, STATE_SERVER_VERSION at the start).</summary>
    public static string Version { get; set; } = Environment.GetEnvironmentVariable("STATE_SERVER_VERSION") ?? "1.0";

    /// <summary>0 normal, 1 planned work, 2 crash (a setting, STATE_SERVER_STATUS at the start).</summary>
    public static int Status { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("STATE_SERVER_STATUS"), out var status) ? status : 0;

    /// <summary>Starts listening on 127.0.0.1 at the port; does nothing if it already listens or the port is taken.</summary>
    public static void Start(int port)
    {
        if (listener != null) return;
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        try
        {
            listener.Start();
        }
        catch (HttpListenerException)
        {
            listener = null; // the port is taken (another run serves it): requests go there
            return;
        }
        new Thread(Serve) { IsBackground = true }.Start();
    }

    static void Serve()
    {
        while (listener != null && listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            var path = context.Request.Url.AbsolutePath;
            string body = path.EndsWith("/state/") ? $"{{\"version\":\"{Version}\",\"status\":{Status}}}"
                : path.StartsWith("/proxies/") ? "127.0.0.1\n127.0.0.1" : null;
            context.Response.StatusCode = body == null ? 404 : 200;
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
