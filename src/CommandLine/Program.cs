/*
 * Turns command-line arguments into a CompileOptions object and builds either one parsed script or
 * every script listed in a project manifest. Main reads the options, picks the input path, derives
 * the output path and collects ProduireFile objects. Either a _setVersionInfo overload then fills
 * in version, admin, packaging and icon settings, and Compile passes everything to a runtime maker
 * or to ScriptFullCompiler. Errors go to standard error, and the static _quiet flag silences all
 * other output. The process exits with code 1 on any failure and with code 0 on success.
 */
using Produire;
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using utopiat;
using System.Collections.Generic;
using Produire.Compiler;
using Produire.Model;
using Produire.Parser;
using Produire.Debugger;
using Produire.TypeModel;

namespace CommandLine
{
	static class Program
	{
		/// <summary>
		/// Set only by the quiet option. Every later banner line and _log call checks it, so it
		/// must be set before anything is printed.
		/// </summary>
		static bool _quiet;

		[STAThread]
		private static void Main(string[] args)
		{
			CompileOptions _parameter = new CompileOptions();

			// MonoMode defaults to true on any platform whose directory separator is not a
			// backslash. The mono option can still force it on.
			_parameter.MonoMode = Path.DirectorySeparatorChar != '\\';
			_parameter.Packaging = PluginPackaging.Full;

			// Stays null unless a non-option argument is given. Main checks for that after the
			// loop and exits with code 1.
			string _file = null;
			string _ext = "rdx";
			CompileKind _kind = CompileKind.Console;
			bool _runtime = false;

			for (int i = 0; i < args.Length; i++)
			{
				string _opt = args[i];

				string __opt;

				// The "--" test must come before the "-" test, or "--x" would become "-x" and
				// match no case.
				if (_opt.StartsWith("--")) { __opt = _opt.Substring(2); }
				else if (_opt.StartsWith("-") || _opt.StartsWith("/")) { __opt = _opt.Substring(1); }
				else { __opt = null; }

				// Unknown options reach the default case and are ignored. Every matched option
				// also ends with continue, so only arguments that are not options reach the _file
				// assignment.
				if (__opt != null)
				{
					switch(__opt)
					{
						case "h":
						case "help":
						case "?":
							Help();
							return;

						case "runtime":
						case "r":
							_runtime = true;
							break;

						case "executable":
							_kind = CompileKind.Executable;
							break;

						case "library":
						case "lib":
							_kind = CompileKind.Library;
							_ext = "dll";
							break;

						case "console":
						case "exe":
							_kind = CompileKind.Console;
							break;

						case "full-only":
							_parameter.Packaging = PluginPackaging.Null;
							break;

						case "x86":
							_parameter.X86ModeOnly = true;
							break;

						case "any":
							_parameter.X86ModeOnly = false;
							break;

						case "uac-mode":
							_parameter.Packaging = PluginPackaging.Admin;
							break;

						case "mono":
							_parameter.MonoMode = true;
							break;

						case "pdb":
							_parameter.OutputPdb = true;
							break;

						case "icon":
							{
								// The ++i consumes the next argument even when _getStringParameter
								// rejects it. For "-icon -pdb a.rdp" an error is printed, "-pdb"
								// is skipped rather than applied, and a.rdp becomes the file.
								string _param = _getStringParameter(__opt, args, ++i);
								if (_param == null) { continue; }
								_parameter.IconFile = _param;
							}
							break;

						case "key-file":
							{
								string _param = _getStringParameter(__opt, args, ++i);
								if (_param == null) { continue; }
								_parameter.KeyFile = _param;
							}
							break;

						case "key-container":
							{
								string _param = _getStringParameter(__opt, args, ++i);
								if (_param == null) { continue; }
								_parameter.KeyContainer = _param;
							}
							break;

						case "version":
						case "v":
							{
								string _param = _getStringParameter(__opt, args, ++i);
								if (_param == null) { continue; }

								// Each dotted part goes into one slot of the ProjectVersion array,
								// up to four parts. For "2.1", slot 0 gets 2 and slot 1 gets 1,
								// and the others keep their values. A part that does not parse
								// writes 0, because TryParse sets its out argument to zero on
								// failure.
								string[] _ss = _param.Split('.');
								int[] _vs = _parameter.ProjectVersion;

								int _length = _ss.Length;

								int.TryParse(_ss[0], out _vs[0]);
								if (_length > 1) { int.TryParse(_ss[1], out _vs[1]); }
								if (_length > 2) { int.TryParse(_ss[2], out _vs[2]); }
								if (_length > 3) { int.TryParse(_ss[3], out _vs[3]); }
							}
							break;

						case "quiet":
							_quiet = true;
							break;

						default:
							continue;
					}
					continue;
				}

				// When several arguments are not options, the last one wins.
				_file = args[i];
			}

			if (!_quiet)
			{
				Console.WriteLine("ReDreamer Compiler Version " + ScriptEngine.Version + " Page 2102 Edition");
				Console.WriteLine("著作権 Copyright (C) " + GetCopyright());
				Console.WriteLine();
			}

			if (string.IsNullOrEmpty(_file))
			{
				_error("コンパイル対象とするファイルを指定してください。かスラッシュを指定した場合、ヘルプ表示します。");

				Environment.Exit(1);
				return;
			}

			// The extension replaces the input's. For example, "C:\a\b.rdp" gives "C:\a\b.rdx".
			string _output = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_file)), Path.GetFileNameWithoutExtension(_file)) + "." + _ext;

			if (!_quiet)
			{
				Console.WriteLine("• コンパイル対象ファイル");
				Console.WriteLine("    " + Path.GetFileName(_file));
				Console.WriteLine();

				Console.WriteLine("• プラグイン読込先ディレクトリ");
				Console.WriteLine("    " + PluginManager.PluginsPath);
				Console.WriteLine();

				Console.WriteLine("コンパイルに入っています。しばらくお待ち下さい。");
			}

			List<ProduireFile> _executes = new List<ProduireFile>();
			string _extension = Path.GetExtension(_file);
			ScriptParser _parser = new ScriptParser(true);
			_parser.ScriptError += _parser_ScriptError;

			// Only the exact ".rdproj" extension is read as a project manifest. Any other file is
			// parsed as a single script.
			if (_extension == ".rdproj")
			{
				ProjectManifest _project = ProjectManifest.Load(_file, _parser);
				if (_project == null)
				{
					_error("プロジェクトファイルを読み込めませんでした。");

					Environment.Exit(1);
					return;
				}

				if (!string.IsNullOrEmpty(_project.IconFile)) { _parameter.IconFile = _project.IconFile; }
				_parameter.ProjectVersion = _project.ProjectVersion;
				_parameter.SetVersionInfo(_project.VersionInfo);

				// A manifest without the resource section has no Sources and so no scripts.
				if (_project.Sources != null)
				{
					foreach (SourceUnit.SourcePair _pair in _project.Sources.List) { _executes.Add(_pair.ProduireFile); }
				}

				// The plain kinds also turn on runtime packaging. The Complied kinds leave
				// _runtime as the command line set it. Any other value changes neither the kind
				// nor the runtime flag.
				switch (_project.Kind)
				{
					case RuntimeKind.Executable:
						_kind = CompileKind.Executable;
						_runtime = true;
						break;

					case RuntimeKind.Console:
						_kind = CompileKind.Console;
						_runtime = true;
						break;

					case RuntimeKind.Library:
						_kind = CompileKind.Library;
						_runtime = true;
						break;

					case RuntimeKind.CompliedExecutable:
						_kind = CompileKind.Executable;
						break;

					case RuntimeKind.CompliedConsole:
						_kind = CompileKind.Console;
						break;

					case RuntimeKind.CompliedLibrary:
						_kind = CompileKind.Library;
						break;
				}
				_parameter.Kind = _kind;

				// The overload for ProjectManifest resets X86ModeOnly and Packaging from the
				// manifest, so the x86, any, full-only and uac-mode options have no effect on
				// projects.
				_setVersionInfo(_parameter, _project, _output);
			}
			else
			{
				ProduireFile _script = _parser.ParseFrom(_file);
				_executes.Add(_script);

				// This sets RunAsAdmin, keeps an -icon option or guesses IconFile, and a Kind it
				// sets from annotations replaces the kind options.
				_parameter.Kind = _kind;
				_setVersionInfo(_parameter, _script, _output);
			}

			// _executes may be empty when a project has no resource section. It is passed on as it
			// is.
			bool _result = Compile(_parameter, _runtime, _output, _executes);

			if (!_quiet) { Console.WriteLine(); }

			if (_result)
			{
				bool _blocked = false;

				// The output is opened only to test whether it is locked. Only an IOException with
				// this exact HResult counts as blocked. Any other open failure, including a
				// missing file, leaves _blocked false.
				try { File.OpenRead(_output).Close(); }
				catch (IOException _ex) { _blocked = _ex.HResult == -2147024671; }

				if (_blocked)
				{
					string _new = "バックアップ";
					string _output2;

					int _count = 2;

					while(true)
					{
						_new = Path.GetFileNameWithoutExtension(_output) + "@" + _count.ToString() + Path.GetExtension(_output);
						_output2 = Path.Combine(Path.GetDirectoryName(_output), _new);
						if (!File.Exists(_output2)) { break; }
						_count++;
					}

					// This is a second build with the same options to the alternate file found
					// above. On success, that file is moved onto _output.
					_result = Compile(_parameter, _runtime, _output2, _executes);

					if (_result)
					{
						// If the move throws, the build counts as failed and the message names the
						// alternate file, which is left where it was written.
						try { File.Move(_output2, _output); }
						catch (Exception) { _result = false; _error("出力ファイルは使用中でした。以下のファイル名で保存しました。" + _new); }
					}
				}
			}

			if (_result)
			{
				if (!_quiet)
				{
					Console.WriteLine("コンパイルが正常に終了しました。");
					Console.WriteLine("    " + _output);
				}
			}
			else
			{
				_error("コンパイルは異常終了しました。");

				// Exit stops the process here, so the Exit(0) below runs only on success.
				Environment.Exit(1);
			}

			Environment.Exit(0);
		}

		/// <summary>
		/// Casts the position to BreakRange so that its Range can appear in the message. The
		/// handler always returns false.
		/// </summary>
		static bool _parser_ScriptError(string _cause, string _source, BreakPoint _position)
		{
			CodeRange _range = ((BreakRange)_position).Range;

			_error("エラー:" + _cause + "(" + _source + "):" + _range.ToString());

			return false;
		}

		/// <summary>
		/// _runtime carries the -runtime flag. True builds a runtime package, and false runs
		/// the full compiler.
		/// </summary>
		static bool Compile(CompileOptions _parameter, bool _runtime, string _output, List<ProduireFile> _executes)
		{
			bool _result;

			if (_runtime)
			{
				_setAdminMode(_parameter);

				if (_parameter.RunAsAdmin && string.IsNullOrEmpty(_parameter.DreamerPhrase))
				{
					_error("管理者実行プログラムの場合、プログラム()呼出合言葉の指定が必須です");
					_result = false;
				}
				else
				{
					_log("実行用にコンパイルを開始しました。");

					// Library output uses its own maker. Executable and console kinds both use
					// ExcutableRuntimeMaker.
					if (_parameter.Kind == CompileKind.Library)
					{
						_result = new LibraryRuntimeMaker() { Parameter = _parameter }.Build(_executes, _output);
					}
					else
					{
						_result = new ExcutableRuntimeMaker() { Parameter = _parameter }.Build(_executes, _output);
					}
				}
			}
			else
			{
				if (_parameter.RunAsAdmin) { _setAdminMode(_parameter); }

				if (_parameter.RunAsAdmin && string.IsNullOrEmpty(_parameter.DreamerPhrase))
				{
					_error("管理者実行プログラムの場合、プログラム()呼出合言葉の指定が必須です");
					_result = false;
				}
				else
				{
					_log("コンパイルを開始しました。");

					ScriptFullCompiler _compiler = new ScriptFullCompiler() { Options = _parameter };
					// Errors from the compiler are reported through the same handler as parser
					// errors.
					_compiler.CompileError += _parser_ScriptError;
					_result = _compiler.Compile(_executes, _output);
				}
			}

			return _result;
		}

		/// <summary>
		/// Returns args[index], or null after printing an error when the index is past the end or
		/// the value starts with "-" or "/". A value that is rejected is still consumed by the
		/// caller.
		/// </summary>
		static string _getStringParameter(string name, string[] args, int index)
		{
			if (index < args.Length)
			{
				string _param = args[index];

				if (_param.StartsWith("//") || _param.StartsWith("-") || _param.StartsWith("/"))
				{
					_error("'" + name + "'オプションに対する引数が存在しません");

					return null;
				}

				return _param;
			}

			_error("'" + name + "'オプションに対する引数が存在しません");

			return null;
		}

		static void _error(string msg)
		{
			RuntimeHelper.GetStandardError().WriteLine(msg);
		}

		/// <summary>
		/// Reads the phrase from ReDreamerCore.dll beside the running executable by calling its
		/// static GetDreamerPhrase through reflection. If the file is missing or any step throws,
		/// DreamerPhrase keeps its earlier value, and Compile then reports the missing-phrase error
		/// if that value is empty.
		/// </summary>
		static void _setAdminMode(CompileOptions _parameter)
		{
			try
			{
				string _path = Path.Combine(Path.GetDirectoryName(FileUtils.GetExecutablePath()), "ReDreamerCore.dll");

				if (File.Exists(_path))
				{
					_log("管理者権限用合言葉を取得中です。。。");

					Assembly _asm = Assembly.LoadFile(_path);
					if (_asm != null)
					{
						string _dreamerPhrase = (string)_asm.GetType("ReDreamer.ProgramReDreamer").GetMethod("GetDreamerPhrase").Invoke(null, new object[0]);

						_parameter.DreamerPhrase = _dreamerPhrase;
					}
				}
			}
			catch (Exception) {}
		}

		static void _log(string msg)
		{
			if (_quiet) { return; }

			Console.WriteLine(msg);
		}

		/// <summary>
		/// Reads settings for a single script from its global annotations. RunAsAdmin is always
		/// overwritten here, and the title comes from the script's full path.
		/// </summary>
		static void _setVersionInfo(CompileOptions _parameter, ProduireFile ent, string _output)
		{
			_parameter.RunAsAdmin = ent.Global.ContainsAnnotation("管理者実行");

			_parameter.VersionInfo["タイトル"] = FileUtils.OnlyLabel(ent.FullPath);

			if (ent.Global.ContainsAnnotation("簡素化"))
			{
				_parameter.Packaging = PluginPackaging.Null;
			}

			// When both the console and library annotations are present, the console annotation
			// wins.
			if (ent.Global.ContainsAnnotation("コンソール"))
			{
				_parameter.Kind = CompileKind.Console;
			}
			else if (ent.Global.ContainsAnnotation("ライブラリ"))
			{
				_parameter.Kind = CompileKind.Library;
			}

			// Without an -icon option, the icon is taken from beside the script first, then from
			// beside the output. It is assigned even when neither file exists.
			if (!string.IsNullOrEmpty(_parameter.IconFile)) { return; }

			string _icon = Path.ChangeExtension(ent.FullPath, "ico");

			if (!File.Exists(_icon))
			{
				_icon = Path.ChangeExtension(_output, "ico");
			}

			_parameter.IconFile = _icon;
		}

		/// <summary>
		/// Copies the project's settings over any values the command line set. RunAsAdmin,
		/// X86ModeOnly and Packaging always come from the manifest. Bundled, which defaults to
		/// true, selects Full packaging, and false selects Null.
		/// </summary>
		static void _setVersionInfo(CompileOptions _parameter, ProjectManifest ent, string _output)
		{
			_parameter.VersionInfo["タイトル"] = ent.Title;

			_parameter.ProjectVersion = ent.ProjectVersion;

			_parameter.SetVersionInfo(ent.VersionInfo);

			_parameter.X86ModeOnly = ent.X86Only;

			_parameter.RunAsAdmin = ent.RunAsAdmin;

			if (ent.Bundled)
			{
				_parameter.Packaging = PluginPackaging.Full;
			}
			else
			{
				_parameter.Packaging = PluginPackaging.Null;
			}

			// At this point IconFile holds either the project's icon entry, set in Main, or the
			// icon option. An absolute path is kept as it is.
			string _icon = _parameter.IconFile;

			if (!FileUtils.IsAbsolutePath(_icon))
			{
				string _name;
				
				// With no icon given, the name is taken from the output. For example, output
				// app.rdx gives app.ico.
				if (string.IsNullOrEmpty(_icon))
				{
					_name = Path.GetFileNameWithoutExtension(_output) + ".ico";
				}
				else
				{
					_name = _icon;
				}

				// The name is looked for beside the project file first, then beside the output.
				// The second path is used even when that file does not exist either.
				_icon = Path.Combine(Path.GetDirectoryName(ent.SourcePath), _name);

				if (!File.Exists(_icon))
				{
					_icon = Path.Combine(Path.GetDirectoryName(_output), _name);
				}
			}

			_parameter.IconFile = _icon;
		}

		static void Help()
		{
			Console.WriteLine();
			Console.WriteLine("    usage: rdrc  [options]  [files...]");
			Console.WriteLine("    single options");
			Console.WriteLine("        -runtime          -r         --runtime");
			Console.WriteLine();
			Console.WriteLine("        -executable                  --executable");
			Console.WriteLine("        -library          -lib       --library");
			Console.WriteLine("        -console          -exe       --console");
			Console.WriteLine();
			Console.WriteLine("        -full-only                   --full-only");
			Console.WriteLine("        -x86                         --x86");
			Console.WriteLine("        -any                         --any");
			Console.WriteLine();
			Console.WriteLine("        -mono                        --mono");
			Console.WriteLine("        -pdb                         --pdb");
			Console.WriteLine();
			Console.WriteLine("        -icon                        --icon");
			Console.WriteLine("        -key-file                    --key-file");
			Console.WriteLine("        -key-container               --key-container");
			Console.WriteLine();
			Console.WriteLine("        -uac-mode                    --uac-mode");
			Console.WriteLine();
			Console.WriteLine("        -version          -v         --version");
			Console.WriteLine("        -quiet                       --quiet");
			Console.WriteLine();
			Console.WriteLine("        -h  -help  -?");
		}

		/// <summary>
		/// Puts the whole BreakRange into the message through string concatenation, where the other
		/// overload uses its Range. This overload also returns false.
		/// </summary>
		static bool _parser_ScriptError(string _cause, string _source, BreakRange _position)
		{
			_error("エラー:" + _cause + "(" + _source + "):" + _position);

			return false;
		}

		/// <summary>
		/// Reads the AssemblyCopyrightAttribute of the assembly that holds ScriptEngine and falls
		/// back to "unknown". The suffix is appended in both cases.
		/// </summary>
		public static string GetCopyright()
		{
			object[] _attrs = typeof(ScriptEngine).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

			string _copyright;

			if (_attrs.Length != 0)
			{
				_copyright = ((AssemblyCopyrightAttribute)_attrs[0]).Copyright;
			}
			else
			{
				_copyright = "unknown";
			}

			_copyright += " All rights reserved.";

			return _copyright;
		}
	}

	/// <summary>
	/// Holds the settings that Load reads from a project XML file. Main and _setVersionInfo copy
	/// them into CompileOptions.
	/// </summary>
	class ProjectManifest
	{
		internal SourceUnit Sources;
		internal readonly Dictionary<string, string> VersionInfo;
		internal string IconFile;
		internal RuntimeKind Kind;
		internal string Title;
		internal bool X86Only;
		internal bool RunAsAdmin;

		internal string SourcePath;
		internal bool Bundled;

		const string Project_ = "プロジェクト";
		const string List = "一覧";
		const string Version = "バージョン";
		const string Resource = "リソース";
		const string EntryPoint = "実行開始";
		const string Path_ = "パス";
		const string Mode = "モード";
		const string 形式 = "形式";
		const string 位置 = "位置";
		const string Item = "項目";
		const string Start = "開始";
		const string 開く = "開く";

		internal int[] ProjectVersion = new int[4];

		/// <summary>
		/// A manifest without a version number yields 1.0.0.0.
		/// </summary>
		internal ProjectManifest()
		{
			ProjectVersion[0] = 1;

			VersionInfo = new Dictionary<string, string>();
		}

		/// <summary>
		/// Returns null when the file cannot be loaded as XML or when the root element has the
		/// wrong name. The version, icon and kind sections are read only inside the resource
		/// branch, so a manifest without that section keeps the default values for all three.
		/// </summary>
		internal static ProjectManifest Load(string file, ScriptParser _parser)
		{
			string _dir = System.IO.Path.GetDirectoryName(file);

			XmlDocument _doc = new XmlDocument();
			// With no resolver, external resources that the XML refers to are not fetched while
			// the file loads.
			_doc.XmlResolver = null;

			try { _doc.Load(file); }
			catch (Exception) { return null; }

			if (_doc.DocumentElement.Name != Project_) { return null; }

			ProjectManifest ent = new ProjectManifest();

			ent.SourcePath = file;

			XmlElement _root = _doc.DocumentElement;

			XmlAttribute _title = _root.Attributes["名"];
			if (_title != null) { ent.Title = _title.Value; }

			XmlAttribute _x86 = _root.Attributes["x86モードのみ"];
			ent.X86Only = _loadXml_b(_x86, false);

			XmlAttribute _admin = _root.Attributes["管理者実行"];
			ent.RunAsAdmin = _loadXml_b(_admin, false);

			// Unlike the other two flags, this one defaults to true when the attribute is absent.
			XmlAttribute _bundled = _root.Attributes["調和"];
			ent.Bundled = _loadXml_b(_bundled, true);

			SourceUnit _sources = null;
			XmlElement _resources = _doc.DocumentElement[Resource];

			if (_resources != null)
			{
				//取得
				List<string> _files = new List<string>();
				foreach (XmlNode _addresse in _resources.ChildNodes)
				{
					//登録
					if (_addresse.Name != Path_) { continue; }
					XmlAttribute _path = _addresse.Attributes[位置];
					if (_path == null) { continue; }

					string _path_ = _path.Value;
					// A path whose second character is a colon, such as "C:\x.rdp", is kept as it
					// is. Any other non-empty path is joined to the manifest's directory. For
					// example, "src\a.rdp" in C:\p becomes C:\p\src\a.rdp.
					if (_path_.Length != 0 && !_path_.Substring(1).StartsWith(":"))
					{
						_path_ = System.IO.Path.Combine(_dir, _path_);
					}

					XmlAttribute _m = _addresse.Attributes[Mode];
					// Entries whose mode is "する" are moved to the front of the list, so when there
					// are several of them, later ones end up ahead of earlier ones. All other
					// entries keep their document order.
					if (_m != null && _m.Value == "する")
					{
						_files.Insert(0, _path_);
					}
					else
					{
						_files.Add(_path_);
					}
				}

				// The sources are parsed once, in the order built above. Main takes the
				// ProduireFile of each pair in that same order.
				_sources = SourceUnit.Load(_files.ToArray(), _parser);

				//バージョン
				XmlElement _version = _doc.DocumentElement[Version];
				if (_version != null)
				{
					XmlAttribute _v = _version.Attributes["数"];
					if (_v != null)
					{
						string[] _vs = _v.Value.Split('.');

						ent.ProjectVersion = new int[4];
						int.TryParse(_vs[0], out ent.ProjectVersion[0]);
						if (_vs.Length > 1) { int.TryParse(_vs[1], out ent.ProjectVersion[1]); }
						if (_vs.Length > 2) { int.TryParse(_vs[2], out ent.ProjectVersion[2]); }
						if (_vs.Length > 3) { int.TryParse(_vs[3], out ent.ProjectVersion[3]); }
					}

					// Child entries with the path name and both attributes fill VersionInfo by
					// name, and a repeated name overwrites the earlier value.
					foreach (XmlNode _addresse in _version.ChildNodes)
					{
						if (_addresse.Name != Path_) { continue; }

						XmlAttribute _name = _addresse.Attributes["名"];
						XmlAttribute _value = _addresse.Attributes["数"];

						if (_name != null && _value != null)
						{
							ent.VersionInfo[_name.Value] = _value.Value;
						}
					}
				}

				//リソース
				XmlElement _rsrc = _doc.DocumentElement["資源"];
				if (_rsrc != null)
				{
					foreach (XmlNode _addresse in _rsrc.ChildNodes)
					{
						if (_addresse.Name != Path_) { continue; }

						XmlAttribute _name = _addresse.Attributes["名"];
						XmlAttribute _value = _addresse.Attributes["数"];

						// Only an entry with both attributes and named as the icon sets IconFile.
						if (_name == null || _value == null) { continue; }
						if (_name.Value == "アイコン")
						{
							ent.IconFile = _value.Value;
						}
					}
				}

				//データ
				XmlElement _data = _doc.DocumentElement["データ"];
				if (_data != null)
				{
					XmlAttribute _kind = _data.Attributes["バージョン情報"];
					if (_kind != null)
					{
						RuntimeKind _ek;

						// If parsing fails, TryParse sets _ek to the default RuntimeKind and that
						// value is stored. When the attribute is absent, Kind keeps its default.
						Enum.TryParse(_kind.Value, out _ek);

						ent.Kind = _ek;
					}
				}
			}

			ent.Sources = _sources;

			return ent;
		}

		/// <summary>
		/// A missing attribute yields defaultValue. A present one is true only when it is exactly "する".
		/// </summary>
		static bool _loadXml_b(XmlAttribute att, bool defaultValue)
		{
			if (att == null) { return defaultValue; }

			return att.Value == "する";
		}
	}
}
