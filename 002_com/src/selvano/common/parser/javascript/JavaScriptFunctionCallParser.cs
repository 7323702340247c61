using System.Collections.Generic;
using System.Text;

namespace com.selvano.common.parser.javascript
{
	/// <summary>
	/// Reads a script of the form <c>name('arg', "arg", ...)</c>, with an optional ';' at the end,
	/// into the JavaScriptFunction it calls. Any other script, or a call with the wrong number
	/// of arguments, gives no function.
	/// </summary>
	public class JavaScriptFunctionCallParser
	{
		private readonly JavaScriptFunction function;

		public JavaScriptFunctionCallParser(string script)
		{
			function = parse(script.Trim());
		}

		public JavaScriptFunction getJavaScriptFunction()
		{
			return function;
		}

		private static JavaScriptFunction parse(string script)
		{
			int open = script.IndexOf('(');
			if (open <= 0)
				return null;
			string name = script.Substring(0, open).Trim();
			List<string> args = readArguments(script, open + 1);
			if (args == null)
				return null;
			switch (name)
			{
				case JavaScriptFunction.HISTORY_BACK:
					return args.Count == 0 ? new HistoryBackFunction() : null;
				case JavaScriptFunction.INDEX_SEARCH:
					return args.Count == 2 ? new IndexSearchFunction(args[0], args[1]) : null;
				case JavaScriptFunction.FILTERED_INDEX_SEARCH:
					return args.Count == 4 ? new FilteredIndexSearchFunction(args[0], args[1], args[2], args[3]) : null;
				case JavaScriptFunction.COND_INDEX_SEARCH:
					return args.Count == 5 ? new CondIndexSearchFunction(args[0], args[1], args[2], args[3], args[4]) : null;
				default:
					return null;
			}
		}

		/// <summary>
		/// The quoted arguments from pos up to the closing parenthesis, or null when the script
		/// does not follow the form.
		/// </summary>
		private static List<string> readArguments(string script, int pos)
		{
			List<string> args = new List<string>();
			while (true)
			{
				pos = skipBlanks(script, pos);
				if (pos >= script.Length)
					return null;
				char c = script[pos];
				if (c == ')')
					break;
				if (c != '\'' && c != '"')
					return null;
				StringBuilder arg = new StringBuilder();
				pos++;
				while (pos < script.Length && script[pos] != c)
				{
					if (script[pos] == '\\' && pos + 1 < script.Length)
						pos++;
					arg.Append(script[pos++]);
				}
				if (pos >= script.Length)
					return null;
				args.Add(arg.ToString());
				pos = skipBlanks(script, pos + 1);
				if (pos < script.Length && script[pos] == ',')
					pos++;
				else if (pos >= script.Length || script[pos] != ')')
					return null;
			}
			pos = skipBlanks(script, pos + 1);
			if (pos < script.Length && script[pos] == ';')
				pos = skipBlanks(script, pos + 1);
			return pos == script.Length ? args : null;
		}

		private static int skipBlanks(string script, int pos)
		{
			while (pos < script.Length && char.IsWhiteSpace(script[pos]))
				pos++;
			return pos;
		}
	}
}
