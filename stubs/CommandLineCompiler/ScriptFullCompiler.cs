// Stand-in for the engine's compiler API as src/CommandLine calls it (see README). Full compiles
// and runtime builds alike hand on to the engine stand-in's AssemblyWriter. OutputPdb, MonoMode,
// KeyContainer and Packaging are kept and change nothing, as the stand-in has no plugins or symbols.
using System.Collections.Generic;
using System.Reflection.Emit;
using Produire.Debugger;
using Produire.Parser;

namespace Produire.Compiler
{
	public enum CompileKind
	{
		Console,
		Executable,
		Library
	}

	public enum PluginPackaging
	{
		Full,
		Null,
		Admin
	}

	public class CompileOptions
	{
		public bool MonoMode;
		public bool X86ModeOnly;
		public bool OutputPdb;
		public bool RunAsAdmin;
		public PluginPackaging Packaging;
		public CompileKind Kind;
		public string IconFile;
		public string KeyFile;
		public string KeyContainer;
		public string DreamerPhrase;
		public int[] ProjectVersion = { 1, 0, 0, 0 };
		public readonly Dictionary<string, string> VersionInfo = new Dictionary<string, string>();

		public void SetVersionInfo(Dictionary<string, string> versionInfo)
		{
			foreach (KeyValuePair<string, string> entry in versionInfo)
			{
				VersionInfo[entry.Key] = entry.Value;
			}
		}

		internal bool Write(List<ProduireFile> sources, string path, AssemblyWriter.ErrorHandler report)
		{
			PEFileKinds kind = Kind == CompileKind.Library ? PEFileKinds.Dll
				: Kind == CompileKind.Executable ? PEFileKinds.WindowApplication : PEFileKinds.ConsoleApplication;
			return AssemblyWriter.Write(sources, path, kind, ProjectVersion, VersionInfo, X86ModeOnly, IconFile, KeyFile, report);
		}
	}

	public class ScriptFullCompiler
	{
		public delegate bool CompileErrorHandler(string cause, string source, BreakRange position);

		public event CompileErrorHandler CompileError;

		public CompileOptions Options;

		public bool Compile(List<ProduireFile> sources, string path)
		{
			return Options.Write(sources, path, delegate (string cause, string source, BreakRange position)
			{
				if (CompileError != null) { CompileError(cause, source, position); }
			});
		}
	}

	/// <summary>
	/// The stand-in's runtime build writes the same assembly as its full compile for Parameter.Kind.
	/// </summary>
	public class ExcutableRuntimeMaker
	{
		public CompileOptions Parameter;

		public bool Build(List<ProduireFile> sources, string path)
		{
			return Parameter.Write(sources, path, null);
		}
	}

	public class LibraryRuntimeMaker : ExcutableRuntimeMaker
	{
	}
}
