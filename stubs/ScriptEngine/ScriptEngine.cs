// Stand-in for the script engine, which this repository does not hold: only the members that the
// two compilers call. See README.
namespace Produire
{
	public static class ScriptEngine
	{
		public static readonly string Version = typeof(ScriptEngine).Assembly.GetName().Version.ToString();
	}
}

namespace Produire.Debugger
{
	/// <summary>
	/// A place in a script. The stand-in's only kind of place is a BreakRange.
	/// </summary>
	public class BreakPoint
	{
	}

	public class BreakRange : BreakPoint
	{
		public readonly CodeRange Range;

		public BreakRange(CodeRange range)
		{
			Range = range;
		}

		public override string ToString()
		{
			return Range.ToString();
		}
	}

	public class CodeRange
	{
		public readonly int Line;
		public readonly int Column;

		public CodeRange(int line, int column)
		{
			Line = line;
			Column = column;
		}

		public override string ToString()
		{
			return Line + "行目 " + Column + "桁目";
		}
	}
}
