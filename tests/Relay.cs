using System.Net;
using System.Text;

namespace AccessControl.Tests;

/// <summary>
/// The address the service layer under test talks to: it passes each request on to the service
/// stand-in, unless a test has set a reply of its own.
/// </summary>
public sealed class Relay : IDisposable
{
    static readonly HttpClient Client = new();
    readonly HttpListener _listener = new();
    readonly string _target;

    public string Url { get; }

    /// <summary>A body to answer every request with instead of the stand-in's reply.</summary>
    public string Reply { get; set; }

    /// <summary>The body of the last answer.</summary>
    public string LastReply { get; private set; }
    public string LastRequest { get; private set; }

    /// <summary>Set to false, the relay refuses connections, as a service the phone can't reach.</summary>
    public bool Online
    {
        set
        {
            if (!value)
            {
                _listener.Stop();
                return;
            }
            _listener.Start();
            _ = Task.Run(Serve);
        }
    }

    public Relay(string target)
    {
        _target = target;
        Url = $"http://127.0.0.1:{StandIn.FreePort()}/appservice/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            LastRequest = context.Request.RawUrl;
            var body = Reply;
            if (body == null)
            {
                var reply = await Client.GetAsync(_target + context.Request.RawUrl.Substring("/appservice/".Length));
                context.Response.StatusCode = (int)reply.StatusCode;
                body = await reply.Content.ReadAsStringAsync();
            }
            LastReply = body;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
