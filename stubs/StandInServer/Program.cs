// Part of the stand-in server (see StandInServer.cs): its start and its admin input. It listens on
// 127.0.0.1 at the port given and reads commands typed on its console, which queue to-do items
// for an account's devices and show its state.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace StandIn
{
	/// <summary>
	/// StandInServer.exe PORT [DATAFOLDER]: serves until "quit", or until stopped when its input
	/// ends (started in the background).
	/// </summary>
	public static class Program
	{
		private const string HELP =
			"queue EMAIL ACTION TYPE [KEY] [NAME=VALUE]...   put a to-do item on the list of each device of the account, e.g.\n" +
			"    queue ann@mail.example GET EBOK B00BREAD05          (a book download; the book joins the library)\n" +
			"    queue ann@mail.example UPD_ANOT EBOK B00SAND001     (download the book's annotations)\n" +
			"    queue ann@mail.example DEL EBOK B00SAND001          (remove the book)\n" +
			"    queue ann@mail.example UPD_LPRD EBOK B00SAND001 sequence=120 \"title=Read on the bus\"\n" +
			"    queue ann@mail.example GET NAMS                     (deregister the device)\n" +
			"    queue ann@mail.example SET ACSR value=secret1,secret2\n" +
			"    queue ann@mail.example SND CMND                     (upload the metrics; key SYSLOG:UPLOAD)\n" +
			"    queue ann@mail.example GET KCPU software_version=3 \"description=A new version\" forced_update=0\n" +
			"    queue ann@mail.example UPLOAD SNAP                  (upload the books' watermarks)\n" +
			"  other attributes: title, sequence, priority, value, url, incremental\n" +
			"state                                             the accounts, devices, to-do lists, acknowledgements, uploads and orders\n" +
			"help                                              this list\n" +
			"quit                                              stop the server";

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("Usage: StandInServer.exe PORT [DATAFOLDER]");
				return 2;
			}
			string data = args.Length > 1 ? args[1] : StandInServer.defaultDataFolder();
			StandInServer server = new StandInServer();
			server.start(port, data);
			Console.WriteLine("Stand-in server at " + server.getAddress() + " (data: " + data + "); type \"help\" for the commands.");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					server.stop();
					return 0;
				}
				Console.WriteLine(admin(server, line));
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>
		/// Runs one admin command and gives its answer.
		/// </summary>
		public static string admin(StandInServer server, string line)
		{
			List<string> words = split(line);
			if (words.Count == 0)
			{
				return "";
			}
			switch (words[0])
			{
				case "help":
					return HELP;
				case "state":
					return server.describeState();
				case "queue":
					if (words.Count < 4)
					{
						return "queue EMAIL ACTION TYPE [KEY] [NAME=VALUE]...";
					}
					string key = null;
					Dictionary<string, string> attributes = new Dictionary<string, string>();
					for (int i = 4; i < words.Count; i++)
					{
						int equals = words[i].IndexOf('=');
						if (equals > 0)
						{
							attributes[words[i].Substring(0, equals)] = words[i].Substring(equals + 1);
						}
						else
						{
							key = words[i];
						}
					}
					try
					{
						return server.queueTodo(words[1], words[2].ToUpperInvariant(), words[3].ToUpperInvariant(), key, attributes);
					}
					catch (Exception e) when (e is ArgumentException || e is FormatException)
					{
						return e.Message;
					}
				default:
					return "Unknown command \"" + words[0] + "\"; type \"help\".";
			}
		}

		/// <summary>
		/// The words of a line; a word in double quotes may hold spaces.
		/// </summary>
		private static List<string> split(string line)
		{
			List<string> words = new List<string>();
			StringBuilder word = null;
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"')
				{
					quoted = !quoted;
					word = word ?? new StringBuilder();
				}
				else if (c == ' ' && !quoted)
				{
					if (word != null)
					{
						words.Add(word.ToString());
					}
					word = null;
				}
				else
				{
					word = (word ?? new StringBuilder()).Append(c);
				}
			}
			if (word != null)
			{
				words.Add(word.ToString());
			}
			return words;
		}
	}
}
