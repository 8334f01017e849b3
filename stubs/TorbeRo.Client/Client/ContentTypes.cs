// Stand-in for the maker's client library content-type table (see README.md): the built-in extension to MIME
// table comes from the MimeTypes package; the user's own mapping is kept in a small file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace TorbeRo.Client.Config
{
	public interface IContentTypeListStorage
	{
		IDictionary<string, string> Mapping { get; }
		void Load();
		void Save();
	}

	// The user's extension to MIME type mapping; extensions are compared without case.
	public class ContentTypeListStorage : IContentTypeListStorage
	{
		private static string FilePath
		{
			get { return Path.Combine(ApplicationInfo.DataFolder, "contenttypes.json"); }
		}

		public IDictionary<string, string> Mapping { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void Load()
		{
			Dictionary<string, string> saved = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : null;
			Mapping = new Dictionary<string, string>(saved ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
		}

		public void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Mapping));
		}
	}
}

namespace TorbeRo.Client.Settings
{
	public interface IContentTypeProvider
	{
		IEnumerable<KeyValuePair<string, string>> Types { get; }
		void Create();
	}

	// The built-in table with the user's mapping over it; keys are extensions with their dot (".txt").
	public class MimeContentTypeProvider : IContentTypeProvider
	{
		private SortedDictionary<string, string> m_types;

		public IEnumerable<KeyValuePair<string, string>> Types
		{
			get { return m_types; }
		}

		public void Create()
		{
			Dictionary<string, string> builtIn = (Dictionary<string, string>)typeof(MimeTypes).GetField("s_typeMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			m_types = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, string> kvp in builtIn)
				m_types["." + kvp.Key] = kvp.Value;

			Config.ContentTypeListStorage storage = new Config.ContentTypeListStorage();
			storage.Load();
			foreach (KeyValuePair<string, string> kvp in storage.Mapping)
				m_types[kvp.Key.StartsWith(".") ? kvp.Key : "." + kvp.Key] = kvp.Value;
		}

		// The content type of a file name by its extension.
		internal static string GetContentType(string fileName)
		{
			MimeContentTypeProvider provider = new MimeContentTypeProvider();
			provider.Create();
			string type;
			return provider.m_types.TryGetValue(Path.GetExtension(fileName), out type) ? type : MimeTypes.FallbackMimeType;
		}
	}
}
