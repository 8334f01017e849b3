using System.Management.Automation;
using TorbeRo.Base;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	/// <summary>
	/// <para type="synopsis">Set logging.</para>
    /// <para type="description">The Set-Logging cmdlet allows you to set logging parameters (level and size).</para>
	/// </summary>
	/// <example>
	///   <para>Example 1: Set logging.</para>
	///   <para></para>    
    /// <code>PS C:\&gt; Set-Logging "logFile" -LogLevel debug -EventListSize 200</code>
	///   <para>Set debug logs.</para>
	///   <para></para>
    /// </example>
	[Cmdlet(VerbsCommon.Set, "Logging")]	
	public class SetLogging : BaseCmdlet
	{
		/// <summary>
		/// Defaults used when LogLevel or EventListSize are omitted.
		/// </summary>
		LoggingLevel m_level = LoggingLevel.info;
		int m_eventListSize = 500;

		/// <summary>
		/// <para type="description">Path to the log file.</para>
		/// </summary>
		[Parameter(Mandatory = true, Position = 0, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "LogPath")]        
        public string LogPath { get; set; }

		/// <summary>
		/// <para type="description">Logging level.</para>
		/// </summary>
		[Parameter(Mandatory = false, Position = 1, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "LogLevel")]
        [ValidateSet("debug", "info","warning", "error", "fatal", "nolog")]
		public string LogLevel
		{
			get 
			{
				// Lowercased so the value read back matches the names in ValidateSet.
				return m_level.ToString().ToLower();
			}
			set
			{
				// Matched case-insensitively against the enum names. ValidateSet only admits
				// listed names, but a name with no enum member would leave m_level unchanged, at
				// info by default.
				foreach(LoggingLevel l in System.Enum.GetValues(typeof(LoggingLevel)))
				{
					if(System.String.Equals(l.ToString(), value, System.StringComparison.InvariantCultureIgnoreCase))
					{
						m_level = l;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// <para type="description">Number of log items to be captured.</para>
		/// </summary>
		[Parameter(Mandatory = false, Position = 2, HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", HelpMessageResourceId = "EventListSize")]        
		public int EventListSize
		{
			get { return m_eventListSize; }
			// No range check: zero or negative sizes are handed to Log as they are.
			set { m_eventListSize = value;  }
		}

		/// <summary>
		/// Main cmdlet method. Validates, initializes and launches logic.
		/// </summary>
		protected override void ProcessRecord()
		{
			// The log file is set up first; the level and list size are applied afterwards on
			// every call, even if they equal the defaults.
			Log.InitFileLogging(LogPath);
			Log.SetLoggingLevel(m_level);
			Log.EventListSize = m_eventListSize;
		}
	}
}
