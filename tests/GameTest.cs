using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game server stand-in, started once on a free port with short phases and a fixed winning number.</summary>
public sealed class Server : IDisposable
{
    public const int WinningNumber = 4;
    static readonly HttpClient http = new HttpClient();
    readonly string state = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    readonly int port;
    Process process;

    public Server()
    {
        Console.SetOut(TextWriter.Null); // the game's log is read from Engine.Log
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", $"http://localhost:{port}/");
        Start();
    }

    public void Start()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs/server/server.js"))) dir = Path.GetDirectoryName(dir);
        var info = new ProcessStartInfo("node", "server.js") { WorkingDirectory = Path.Combine(dir, "stubs/server"), RedirectStandardOutput = true };
        info.Environment["PORT"] = port.ToString();
        info.Environment["BIDDING_SECONDS"] = "3";
        info.Environment["PHASE_SECONDS"] = "1";
        info.Environment["WINNING_NUMBER"] = WinningNumber.ToString();
        info.Environment["STATE_FILE"] = state;
        process = Process.Start(info);
        process.BeginOutputReadLine();
        for (int i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient("localhost", port); return; }
            catch (SocketException) { System.Threading.Thread.Sleep(100); }
        }
        throw new Exception("the server stand-in did not start");
    }

    public void Stop()
    {
        process.Kill();
        process.WaitForExit();
    }

    public void Dispose()
    {
        Stop();
        File.Delete(state);
    }

    /// <summary>An account made straight on the server; returns its email.</summary>
    public static string Register()
    {
        string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@t.io";
        string body = "{\"mobile\":\"1234567890\",\"email\":\"" + email + "\",\"password\":\"secret1\",\"deviceId\":\"t\"}";
        http.PostAsync(Environment.GetEnvironmentVariable("GAME_SERVER_URL") + "api/users/register",
            new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        return email;
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<Server> { }

/// <summary>A test drives the real scenes, built by the example's builders, with the commands a user types.</summary>
[Collection("game")]
public abstract class GameTest
{
    protected readonly Server server;
    protected Host host;

    protected GameTest(Server server)
    {
        this.server = server;
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    protected static string LoginFile => Path.Combine(Application.persistentDataPath, "login.json");

    /// <summary>Starts the game and waits out the splash.</summary>
    protected void Start()
    {
        host = new Host();
        Run("wait 1.3");
    }

    protected string Run(params string[] lines) => string.Concat(lines.Select(host.Execute));

    protected static string Screen => Host.Show();

    /// <summary>The object of that name, an active one first (prefabs share names with their clones).</summary>
    protected static GameObject Obj(string name) => Engine.Objects.Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy).First();

    protected static T Get<T>(string name) => Obj(name).GetComponent<T>();

    protected static string Text(string name) => Get<UnityEngine.UI.Text>(name).text;

    protected static int Count(string text)
    {
        lock (Engine.Log) return Engine.Log.Count(l => l != null && l.Contains(text));
    }

    /// <summary>Runs frames until the condition holds (or the time is up); says whether it held.</summary>
    protected bool Until(Func<bool> condition, float seconds = 12)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end) host.Frame();
        return condition();
    }

    /// <summary>Runs frames until a new log line holds the text.</summary>
    protected void WaitFor(string text, float seconds = 12)
    {
        int before = Count(text);
        Assert.True(Until(() => Count(text) > before, seconds), "not logged: " + text);
    }

    /// <summary>Starts the game and logs in through the login page; returns the email.</summary>
    protected string LogIn()
    {
        string email = Server.Register();
        Start();
        Run("type AccountInput " + email, "type PasswordInput secret1", "click EnterButton");
        Assert.True(Until(() => Text("LoggedIDText") == email), Screen);
        return email;
    }

    /// <summary>Logs in and enters Play with the chosen game, waiting for the socket's welcome.</summary>
    protected PlayManager Play(string game = "LuckySpinButton")
    {
        LogIn();
        Run("click " + game, "click PlayButton");
        WaitFor("Welcome message received");
        return PlayManager.instance;
    }
}
