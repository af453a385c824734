// Stand-in for engine helpers that src/CommandLine calls (see README).
using System.IO;
using System.Reflection;

namespace Produire
{
	public static class RuntimeHelper
	{
		public static TextWriter GetStandardError()
		{
			return System.Console.Error;
		}
	}
}

namespace Produire.TypeModel
{
	public static class PluginManager
	{
		/// <summary>
		/// The folder the engine would load plugins from; the stand-in loads none.
		/// </summary>
		public static readonly string PluginsPath = Path.Combine(Path.GetDirectoryName(typeof(PluginManager).Assembly.Location), "plugins");
	}
}

namespace utopiat
{
	public static class FileUtils
	{
		public static string GetExecutablePath()
		{
			return Assembly.GetEntryAssembly().Location;
		}

		/// <summary>
		/// The file name without its folder and extension.
		/// </summary>
		public static string OnlyLabel(string path)
		{
			return Path.GetFileNameWithoutExtension(path);
		}

		public static bool IsAbsolutePath(string path)
		{
			return Path.IsPathRooted(path);
		}
	}
}
