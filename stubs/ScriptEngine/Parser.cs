// Stand-in for the script engine's parser and file model (see README). Its whole grammar: blank
// lines, comment lines starting with //, annotation lines ※name, and the display statement
// 「text」を表示する (or 「text」を表示). Any other line is an error recorded on the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Produire.Debugger;
using Produire.Model;

namespace Produire.Parser
{
	public class ScriptParser
	{
		public delegate bool ScriptErrorHandler(string cause, string source, BreakPoint position);

		/// <summary>
		/// Told of each error as it is found. The errors stay on the file either way, and the
		/// compilers report only those that no handler was told of.
		/// </summary>
		public event ScriptErrorHandler ScriptError;

		/// <summary>
		/// Kept; the stand-in reads plain UTF-8 text only.
		/// </summary>
		public bool IsRtfNewLine;

		static readonly Regex Display = new Regex("^「(.*)」を表示(する)?$");

		/// <summary>
		/// The stand-in parses in the same way for every mode.
		/// </summary>
		public ScriptParser(bool compileMode)
		{
		}

		public ProduireFile ParseFrom(string path)
		{
			ProduireFile file = new ProduireFile(Path.GetFullPath(path));
			string[] lines;
			try
			{
				lines = File.ReadAllLines(path, Encoding.UTF8);
			}
			catch (Exception e)
			{
				AddError(file, e.Message, 1, 1);
				return file;
			}

			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("//")) { continue; }
				if (line.StartsWith("※"))
				{
					file.Global.Annotations.Add(line.Substring(1).Trim());
					continue;
				}
				Match display = Display.Match(line);
				if (display.Success)
				{
					file.Texts.Add(display.Groups[1].Value);
					continue;
				}
				AddError(file, "解釈できない文です: " + line, i + 1, lines[i].IndexOf(line[0]) + 1);
			}
			return file;
		}

		void AddError(ProduireFile file, string cause, int line, int column)
		{
			BreakRange position = new BreakRange(new CodeRange(line, column));
			file.Errors.Add(new KeyValuePair<string, BreakRange>(cause, position));
			if (ScriptError != null)
			{
				file.ErrorsReported = true;
				ScriptError(cause, Path.GetFileName(file.FullPath), position);
			}
		}
	}

	public class SourceUnit
	{
		public class SourcePair
		{
			public ProduireFile ProduireFile;
		}

		public readonly List<SourcePair> List = new List<SourcePair>();

		public static SourceUnit Load(string[] files, ScriptParser parser)
		{
			SourceUnit unit = new SourceUnit();
			foreach (string file in files)
			{
				unit.List.Add(new SourcePair() { ProduireFile = parser.ParseFrom(file) });
			}
			return unit;
		}
	}
}

namespace Produire
{
	/// <summary>
	/// One parsed script: its annotations, the texts of its display statements and its errors.
	/// </summary>
	public class ProduireFile
	{
		public readonly string FullPath;
		public readonly GlobalScope Global = new GlobalScope();
		public readonly List<string> Texts = new List<string>();
		public readonly List<KeyValuePair<string, BreakRange>> Errors = new List<KeyValuePair<string, BreakRange>>();

		/// <summary>
		/// True when the parser's ScriptError handler has been told of the errors.
		/// </summary>
		public bool ErrorsReported;

		public ProduireFile(string fullPath)
		{
			FullPath = fullPath;
		}

		public static ProduireFile Load(string path)
		{
			return new Produire.Parser.ScriptParser(true).ParseFrom(path);
		}
	}
}

namespace Produire.Model
{
	/// <summary>
	/// A script's global scope; the stand-in keeps only its annotations.
	/// </summary>
	public class GlobalScope
	{
		public readonly List<string> Annotations = new List<string>();

		public bool ContainsAnnotation(string name)
		{
			return Annotations.Contains(name);
		}
	}
}
