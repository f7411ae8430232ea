/*
 * Builds the scenes the tests use. Script makes a fresh Scene and runs a script in it one line at
 * a time, and Then carries on in an existing scene the same way. The script constants nest, each
 * adding the next calibration step to the one before it. VersionServer is a local HTTP endpoint
 * that answers every request with one chosen text and records each request's path and query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>Runs command lines through the example's scene, as its start command does.</summary>
public static class Run
{
    /// <summary>
    /// Scripts that must not reach a VersionServer start with this line; it points the scene at
    /// port 1 on the loopback address instead.
    /// </summary>
    public const string NoServer = "server http://127.0.0.1:1/metrics.php\n";

    public const string TwoControllers = NoServer + @"
        device 0 Headset HMD-1
        pose 0 0 1.7 0
        device 1 Controller LHR-A left
        device 2 Controller LHR-B right
        pose 1 -0.3 1.2 0.4
        pose 2 1 1.5 -1
        frames 1
        choose Capture Card
        next
        frames 1";

    /// <summary>
    /// Pulling device 1's trigger makes the left controller the hand, so later poses of device 1
    /// are the points being marked.
    /// </summary>
    public const string LeftIsHand = TwoControllers + @"
        hold 1 trigger
        frames 1
        release 1 trigger";

    public const string CameraPointMarked = LeftIsHand + @"
        pose 1 1 1.5 -0.9
        hold 1 grip
        frames 1
        release 1 grip";

    /// <summary>The adjustment screen, with the camera at (1, 1.5, -0.9) looking along z and the
    /// hand (device 1) at (2, 1.5, 2).</summary>
    public const string Adjusting = CameraPointMarked + @"
        frames 1
        pose 1 0 1.5 2
        hold 1 grip
        frames 1
        release 1 grip
        pose 1 2 1.5 2
        frames 1
        hold 1 grip
        frames 1
        release 1 grip
        frames 1
        hold 1 trigger
        frames 1
        release 1 trigger
        frames 1";

    /// <summary>
    /// The scene writes to a StringWriter that the tests never read, so that output is not checked.
    /// </summary>
    public static Scene Script(string script) { return new Scene(new StringWriter()).Then(script); }

    public static Scene Then(this Scene scene, string script) {
        // Splitting only on '\n' passes each line with its indentation, and blank lines from the
        // verbatim strings reach Scene.Run too.
        foreach (string line in script.Split('\n')) scene.Run(line);
        return scene;
    }
}

/// <summary>A version server on this machine: answers every request with one text and keeps the
/// requests' URLs.</summary>
public sealed class VersionServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<string> requests = new List<string>();
    public readonly string url;

    public VersionServer(string newestBuild) {
        // Binding to port 0 makes the OS pick a free port; it is read back and released so that
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/metrics.php";
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // The thread is a background thread, so it does not keep the process alive; Dispose closes
        // the listener, GetContext then throws, and the empty catches end the loop.
        new Thread(() => {
            try {
                while (true) {
                    HttpListenerContext context = listener.GetContext();
                    // Only the path and query are kept, which is the part the metrics assertions
                    // match against.
                    lock (requests) requests.Add(context.Request.Url.PathAndQuery);
                    // For the null case the test passes "", so every response has an empty body.
                    byte[] body = Encoding.UTF8.GetBytes(newestBuild);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            } catch (HttpListenerException) {
            } catch (ObjectDisposedException) {
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose() { listener.Close(); }
}
