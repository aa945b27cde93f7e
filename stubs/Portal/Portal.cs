// Stand-in for the two servers the app talks to: the environment-link providers (a SOAP 1.1
// service, namespace http://tempuri.org/) and the portal web server. It serves, on one port, from a
// data folder:
//   links.txt               "provider number answer" a line: the answer "baseUrl|environment|redirect"
//                           that the provider (the first segment of its path) gives for the phone
//                           number; the number * answers any other number
//   NewChangeVignetteFlow   true or false, the config key every environment answers (false if absent)
//   documents/ID_GUID.pdf   the invoice that GetDocument answers for that id and guid
// and the portal pages as plain HTML; anything else is 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Main creates the data folder and parks its thread, while Start's background loop hands each
/// accepted request to the thread pool and ends once the listener stops, swallowing the exceptions
/// its blocked wait then throws. Answer collapses repeated slashes, takes the first matching branch
/// and writes one response. Files are re-read on every request, so edits apply at once. A missing
/// telNumber becomes empty, which no split row can equal, so only a * row answers it, and finding
/// no row gives a 500 fault.
/// </summary>
public static class Portal
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Tempuri = "http://tempuri.org/";
    private static readonly string[] Pages = { "/purchase/", "/check/", "/claim/", "/correction/", "/carrie/addvignette/" };

    public static void Main(string[] args)
    {
        var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "portal-data");
        Directory.CreateDirectory(folder);
        Start(folder);
        Console.WriteLine($"Portal stand-in on port 8888, data in {folder}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string folder, int port = 8888)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(folder, context));
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(string folder, HttpListenerContext context)
    {
        var request = context.Request;
        var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/");
        var status = 200;
        var type = "text/html; charset=utf-8";
        byte[] body;
        var document = Path.Combine(folder, "documents", $"{Path.GetFileName(request.QueryString["id"])}_{Path.GetFileName(request.QueryString["guid"])}.pdf");
        if (path.EndsWith("/EnvironmentLinkProviderService"))
        {
            type = "text/xml; charset=utf-8";
            var telNumber = (string)XDocument.Load(request.InputStream).Descendants(Tempuri + "telNumber").FirstOrDefault() ?? "";
            var link = Link(folder, path.Split('/')[1], telNumber);
            var answer = link == null
                ? new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", "No environment for " + telNumber))
                : new XElement(Tempuri + "GetEnvironmentLinkResponse", new XElement(Tempuri + "GetEnvironmentLinkResult", link));
            status = link == null ? 500 : 200;
            body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer))).ToString());
        }
        else if (path.EndsWith("/carrie/GetConfigKey") && request.QueryString["key"] == "NewChangeVignetteFlow")
        {
            type = "application/json";
            var flow = Path.Combine(folder, "NewChangeVignetteFlow");
            body = Encoding.UTF8.GetBytes($"{{\"value\":{(File.Exists(flow) && File.ReadAllText(flow).Trim() == "true" ? "true" : "false")}}}");
        }
        else if (path.EndsWith("/carrie/GetDocument") && File.Exists(document))
        {
            type = "application/pdf";
            body = File.ReadAllBytes(document);
        }
        else if (Pages.Any(path.EndsWith))
        {
            var title = path.TrimEnd('/').Split('/').Last();
            body = Encoding.UTF8.GetBytes($"<!DOCTYPE html>\n<html><head><title>{title}</title></head><body><h1>{title}</h1><p>{WebUtility.HtmlEncode(request.Url.Query)}</p></body></html>");
        }
        else
        {
            status = 404;
            body = Encoding.UTF8.GetBytes("<html><body><h1>404 Not Found</h1></body></html>");
        }
        Console.WriteLine($"{request.HttpMethod} {request.Url} {status}");
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private static string Link(string folder, string provider, string telNumber)
    {
        var file = Path.Combine(folder, "links.txt");
        var rows = File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries)).Where(r => r.Length == 3 && r[0] == provider).ToList()
            : new System.Collections.Generic.List<string[]>();
        return (rows.FirstOrDefault(r => r[1] == telNumber) ?? rows.FirstOrDefault(r => r[1] == "*"))?[2];
    }
}
