using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace TorbeRo.Explorer.Tests;

// Starts moto (S3 and Glacier) on a free loopback port, points HOME at a temp folder and opens a runspace with the
// module imported as pwsh loads it; $fs and $s3 are the two connections.
public sealed class PowerShellFixture : IDisposable
{
	private readonly Process m_moto;
	private readonly Runspace m_runspace;

	public PowerShellFixture()
	{
		Home = Directory.CreateTempSubdirectory("torbero-test-").FullName;
		// This is set for the whole test process, so the module saves its settings under the temp
		// folder.
		Environment.SetEnvironmentVariable("HOME", Home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
		// Port 0 lets the OS pick a free port; the listener is stopped again so moto can bind that
		// port.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		// Glacier connections take no -Endpoint; the AWS SDK's endpoint variable sends them to
		// moto.
		Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", $"http://127.0.0.1:{Port}");

		var start = new ProcessStartInfo("python3", $"-m moto.server -H 127.0.0.1 -p {Port}") { RedirectStandardError = true, RedirectStandardOutput = true };
		// Debian's flask_cors alone, where pip's python lacks it (not the whole dist-packages: its Flask is older).
		string cors = "/usr/lib/python3/dist-packages/flask_cors";
		if (Directory.Exists(cors))
		{
			string lib = Directory.CreateDirectory(Path.Combine(Home, "pylib")).FullName;
			File.CreateSymbolicLink(Path.Combine(lib, "flask_cors"), cors);
			start.Environment["PYTHONPATH"] = lib;
		}
		m_moto = Process.Start(start);
		// Both streams are drained, so moto can't block on a full pipe.
		m_moto.BeginErrorReadLine();
		m_moto.BeginOutputReadLine();
		using var http = new HttpClient();
		// Moto gets 101 tries, 200 ms apart (about 20 s); after the last failed try the exception
		// escapes and the fixture fails.
		for (int i = 0; ; i++)
		{
			try
			{
				http.GetAsync($"http://127.0.0.1:{Port}/").Result.EnsureSuccessStatusCode();
				break;
			}
			catch when (i < 100)
			{
				Thread.Sleep(200);
			}
		}

		var state = InitialSessionState.CreateDefault2();
		state.ImportPSModule(Path.Combine(AppContext.BaseDirectory, "TorbeRo.Explorer.PSSnapIn.psd1"));
		m_runspace = RunspaceFactory.CreateRunspace(state);
		m_runspace.Open();
		Run($"Set-CloudOption -PathStyle path; $s3 = Get-CloudS3Connection key secret -Endpoint 127.0.0.1:{Port} -UseSSL:$false; $fs = Get-CloudFilesystemConnection");
	}

	public string Home { get; }
	public int Port { get; }

	// Runs a script in the shared runspace; a terminating error throws.
	public Result Run(string script)
	{
		// A new PowerShell for each call over one runspace: $fs, $s3 and variables set by tests
		// persist between calls.
		using var ps = PowerShell.Create();
		ps.Runspace = m_runspace;
		ps.AddScript(script);
		Collection<PSObject> output = ps.Invoke();
		// Non-terminating errors are returned as strings, not thrown.
		return new Result(output, ps.Streams.Error.Select(e => e.ToString()).ToArray(), ps.Streams.Warning.Select(w => w.Message).ToArray(),
			ps.Streams.Verbose.Select(v => v.Message).ToArray(), ps.Streams.Progress.Count);
	}

	// A new folder under HOME holding the given files ("dir/name" = content); its path.
	public string Tree(params string[] files)
	{
		string root = Directory.CreateDirectory(Path.Combine(Home, Path.GetRandomFileName())).FullName;
		foreach (string file in files)
		{
			// Only the first '=' splits, so content may hold '='; an entry with no '=' (such as
			// "z/") is a folder.
			string[] parts = file.Split('=', 2);
			string path = Path.Combine(root, parts[0]);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (parts.Length == 2)
				File.WriteAllText(path, parts[1]);
			else
				Directory.CreateDirectory(path);
		}
		return root;
	}

	public void Dispose()
	{
		m_runspace.Dispose();
		// Kill(true) also ends moto's child processes.
		m_moto.Kill(true);
	}

	public record Result(Collection<PSObject> Output, string[] Errors, string[] Warnings, string[] Verbose, int Progress)
	{
		public string[] Strings => Output.Select(o => o.ToString()).ToArray();

		public T[] Prop<T>(string name) => Output.Select(o => (T)o.Properties[name].Value).ToArray();
	}
}

/// <summary>
/// Classes in the "ps" collection share one fixture and never run in parallel, which the shared
/// options and runspace rely on.
/// </summary>
[CollectionDefinition("ps")]
public class PowerShellCollection : ICollectionFixture<PowerShellFixture>
{
}
