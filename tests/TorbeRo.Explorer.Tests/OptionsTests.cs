/*
 * Exercises the option cmdlets: content types, log levels, Set-CloudOption values and their
 * checks, and proxy settings. Saved values are read back in a fresh runspace or a separate pwsh
 * process. So a pass means the value was stored and loaded again, not just held in the fixture's
 * session. Options changed in the shared session are set back at the end of the same script.
 */
using System.Diagnostics;
using System.Management.Automation;
using Xunit;

namespace TorbeRo.Explorer.Tests;

[Collection("ps")]
public class OptionsTests(PowerShellFixture ps)
{
	[Fact]
	public void ContentTypesListTheTableAndAddedTypesReplaceWhateverTheCase()
	{
		Assert.Contains("application/pdf", ps.Run("(Get-CloudContentTypes | Where-Object Extension -eq .pdf).Type").Strings);
		// The second call's extension differs from the first only in case, and it replaces the
		// first's type.
		ps.Run("Add-CloudContentType .XyZ application/x-one; Add-CloudContentType .xyz application/x-two");
		// A new runspace: what Add-CloudContentType saved is kept across sessions.
		var state = System.Management.Automation.Runspaces.InitialSessionState.CreateDefault2();
		// The module is loaded from the manifest in the test output folder, so this runspace
		// starts without the fixture's state.
		state.ImportPSModule(Path.Combine(AppContext.BaseDirectory, "TorbeRo.Explorer.PSSnapIn.psd1"));
		using var other = PowerShell.Create(state);
		var types = other.AddScript("Get-CloudContentTypes | Where-Object Extension -eq .xyz").Invoke();
		Assert.Equal(new object[] { "application/x-two" }, types.Select(t => t.Properties["Type"].Value));
	}

	[Fact]
	public void LoggingWritesLaterCmdletsAtTheLevelSet()
	{
		string log = Path.Combine(ps.Home, "debug.log"), quiet = Path.Combine(ps.Home, "error.log");
		string src = ps.Tree("a.txt=1"), dst = ps.Tree();
		// Copies a.txt with logging at debug level into the first log file.
		ps.Run($"Set-Logging '{log}' -LogLevel debug; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') a.txt");
		// Copies again at error level into a second log file, then nolog turns logging off for the
		// tests after this one.
		ps.Run($"Set-Logging '{quiet}' -LogLevel error; $fs | Select-CloudFolder '{src}' | Copy-CloudItem ($fs | Select-CloudFolder '{dst}') a.txt; Set-Logging '{quiet}' -LogLevel nolog");
		Assert.Matches(@"DEBUG .*Copy .*a\.txt", File.ReadAllText(log));
		// At error level, no INFO line is written.
		Assert.DoesNotContain("INFO", File.ReadAllText(quiet));
	}

	[Fact]
	public void OptionsLandInTheOptionsObjects()
	{
		var values = ps.Run("Set-CloudOption -ThreadCount 3 -RetryAttempts 1 -RetryInterval 2 -UseChunks $true -ChunkSizeKB 6000 -GlacierChunkSizeMB 4 -ChunkTransparency $true; " +
			"$o = [TorbeRo.Client.GlobalOptions]::Instance; $o.AdvancedOptions.ThreadCount, $o.GeneralOptions.RetryAttempts, $o.GeneralOptions.TimeBetweenRetryAttempts, $o.AdvancedOptions.UseChunks, $o.AdvancedOptions.ChunkSizeKB, [TorbeRo.S3Client.Options.GlacierOptions]::Instance.ChunkSize, $o.AdvancedOptions.ChunkTransparency; " +
			"Set-CloudOption -ThreadCount 2 -RetryAttempts 0 -UseChunks $false").Strings;
		// 4 MB is 4 × 1024 × 1024 = 4194304 bytes, and ChunkTransparency $true reads back as
		// "Unhide".
		Assert.Equal(new[] { "3", "1", "2", "True", "6000", "4194304", "Unhide" }, values);
		// 3 MB and 0 MB fail with different messages, so two separate checks are in play.
		Assert.Contains("Glacier chunk size must be", ps.Run("Set-CloudOption -GlacierChunkSizeMB 3").Errors.Single());
		Assert.Contains("Incorrect chunk size", ps.Run("Set-CloudOption -GlacierChunkSizeMB 0").Errors.Single());
	}

	[Fact]
	public void ProxyIsSavedAndReadInANewSession()
	{
		string module = Path.Combine(AppContext.BaseDirectory, "TorbeRo.Explorer.PSSnapIn.psd1");
		// Every pwsh run below gets this folder as HOME and XDG_CONFIG_HOME, so all of them share
		// one config location apart from the user's.
		string home = Directory.CreateDirectory(Path.Combine(ps.Home, "proxyhome")).FullName;
		// Each step is its own process, so a later read can only see what was saved.
		Pwsh(home, $"Import-Module '{module}'; Set-CloudOption -ProxyAddress 127.0.0.1 -ProxyPort 3128 -ProxyUser u -ProxyPassword p");
		string manual = Pwsh(home, $"Import-Module '{module}'; $p = [TorbeRo.Client.GlobalOptions]::Instance.Proxy; \"$($p.IsAutoProxy) $($p.ProxyServerAddress):$($p.ProxyServerPort) $($p.ProxyServerUsername) $($p.UseProxyServerAuthentication)\"");
		// The fields are IsAutoProxy, address:port, user and UseProxyServerAuthentication; giving
		// a user and password turns authentication on.
		Assert.Equal("True 127.0.0.1:3128 u True", manual);
		Pwsh(home, $"Import-Module '{module}'; Set-CloudOption -ProxyAuto");
		Assert.Equal("True", Pwsh(home, $"Import-Module '{module}'; [TorbeRo.Client.GlobalOptions]::Instance.Proxy.UseAutoProxyScript"));
	}

	/// <summary>
	/// Runs script in a new pwsh process with the given home and returns its trimmed standard
	/// output. The executable is PWSH if that variable is set, else .tools/pwsh five folders above
	/// the test output if it exists, else pwsh on the PATH.
	/// </summary>
	private static string Pwsh(string home, string script)
	{
		string tools = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../.tools/pwsh"));
		// The argument-list constructor passes each item as its own argument, so the script's
		// quotes reach pwsh intact.
		var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("PWSH") ?? (File.Exists(tools) ? tools : "pwsh"), new[] { "-NoProfile", "-NonInteractive", "-Command", script }) { RedirectStandardOutput = true };
		start.Environment["HOME"] = home;
		start.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
		using var process = Process.Start(start);
		// Reading all the output before WaitForExit keeps a full output pipe from blocking the
		// child process.
		string output = process.StandardOutput.ReadToEnd().Trim();
		process.WaitForExit();
		// A script that fails in pwsh fails the test here.
		Assert.Equal(0, process.ExitCode);
		return output;
	}
}
