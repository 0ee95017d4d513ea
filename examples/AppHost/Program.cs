/*
 * Runs an interactive console session against a Device. It launches the device, prints its screen,
 * then reads one command per line, splits it into words and hands them to Run. A command that
 * returns text prints that text. A command that returns null is followed by a fresh screen
 * capture, printed in full for "screen" and as a line diff against the previous capture otherwise.
 * That capture then becomes the baseline. Device, argument, parse and timeout errors print with a
 * "!" prefix and the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Host;

namespace AppHost
{
	static class Program
	{
		/// <summary>
		/// Returned by Run for any unknown command, which includes "help" itself.
		/// </summary>
		const string Help = @"screen | tap SEL | longpress SEL | doubletap SEL | type SEL TEXT | enter SEL | pinch SEL FACTOR
scroll DX | menu ITEM | back | icon | rotate | relaunch | intent ACTION [KEY=VALUE ...] | alarms
wifi on|off | gallery FILE | clipboard | notifications | intents | help | quit
SEL: an id or a text, scoped as parent/child, #n for the n-th match; quote words with spaces.";

		static void Main(string[] args)
		{
			// The first command-line argument is handed to the Device constructor, with "appdata"
			// otherwise; the using block disposes the device on "quit" or at end of input.
			using (var device = new Device(args.Length > 0 ? args[0] : "appdata")) {
				device.Launch();
				var screen = device.Screen();
				Console.Write(screen);
				string line;
				// Prompt returns true in every case; it sits in the condition only so the prompt
				// is written before each read.
				while (Prompt() && (line = Console.ReadLine()) != null) {
					// A double-quoted run yields its inside without quotes, e.g. tap "Sign in"
					// gives ["tap", "Sign in"]; other words are whitespace-delimited, and ""
					// yields an empty word.
					var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
					// Blank lines and lines whose first word starts with # are skipped, so scripts
					// can hold comments.
					if (words.Count == 0 || words[0].StartsWith("#"))
						continue;
					if (words[0] == "quit")
						break;
					// With piped input there is no prompt, so each command is echoed to keep the
					// output readable as a transcript.
					if (Console.IsInputRedirected)
						Console.WriteLine("> " + line);
					try {
						var answer = Run(device, words[0], words.Skip(1).ToList());
						// A text answer skips the screen capture, so the baseline stays the last
						// captured screen.
						if (answer != null) {
							Console.WriteLine(answer);
							continue;
						}
						var now = device.Screen();
						Console.Write(words[0] == "screen" ? now : Diff(screen, now));
						screen = now;
					} catch (Exception e) when (e is DeviceException || e is ArgumentException || e is FormatException || e is TimeoutException) {
						Console.WriteLine("! " + e.Message + (e.InnerException != null ? Environment.NewLine + e.InnerException : ""));
					}
				}
			}
		}

		/// <summary>
		/// Maps a command word and its arguments to one Device call. It returns null when the
		/// screen may have changed, which makes Main show a diff. It returns text for queries and
		/// for settings whose effect is not on the screen.
		/// </summary>
		static string Run(Device device, string command, List<string> a)
		{
			// A missing argument throws ArgumentException, which Main prints instead of stopping.
			string Arg(int i) => i < a.Count ? a[i] : throw new ArgumentException("missing argument; try: help");
			switch (command) {
			case "screen":
				return null;
			case "tap":
				device.Tap(Arg(0));
				return null;
			case "longpress":
				device.LongPress(Arg(0));
				return null;
			case "doubletap":
				device.DoubleTap(Arg(0));
				return null;
			case "type":
				// All words after the selector are joined with single spaces, so runs of spaces
				// survive only inside quotes.
				device.Type(Arg(0), string.Join(" ", a.Skip(1)));
				return null;
			case "enter":
				device.Enter(Arg(0));
				return null;
			case "pinch":
				// Invariant culture makes "1.5" parse the same in every locale.
				device.Pinch(Arg(0), float.Parse(Arg(1), CultureInfo.InvariantCulture));
				return null;
			case "scroll":
				device.Scroll(int.Parse(Arg(0)));
				return null;
			case "menu":
				device.PickMenuItem(Arg(0));
				return null;
			case "back":
				device.Back();
				return null;
			case "icon":
				device.AppIcon();
				return null;
			case "rotate":
				device.Rotate();
				return null;
			case "relaunch":
				device.Relaunch();
				return null;
			case "intent":
				// Each pair splits at its first '=' only, so "url=a=b" gives key url and value
				// "a=b", while a bare KEY gets "". A repeated key makes ToDictionary throw
				// ArgumentException, which Main reports.
				device.SendIntent(Arg(0), a.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Value(p.Length > 1 ? p[1] : "")));
				return null;
			case "alarms":
				return device.FireAlarms() + " alarm(s) fired";
			case "wifi":
				// Any word other than "on" turns wifi off.
				device.Wifi = Arg(0) == "on";
				return "wifi " + (device.Wifi ? "on" : "off");
			case "gallery":
				device.GalleryPicture = Arg(0);
				return "the gallery returns " + Arg(0);
			case "clipboard":
				return device.Clipboard ?? "(empty)";
			case "notifications":
				// An empty log prints the single line "(none)".
				return string.Join(Environment.NewLine, device.NotificationLog.DefaultIfEmpty("(none)"));
			case "intents":
				return string.Join(Environment.NewLine, device.HandedOn.DefaultIfEmpty("(none)"));
			default:
				return Help;
			}
		}

		static bool Prompt()
		{
			if (!Console.IsInputRedirected)
				Console.Write("> ");
			return true;
		}

		/// <summary>
		/// "true" or "false" become a bool, integer text becomes an int, and anything else stays a
		/// string, e.g. "42" gives 42 but "1.5" stays "1.5".
		/// </summary>
		static object Value(string s)
		{
			return bool.TryParse(s, out var b) ? b : int.TryParse(s, out var i) ? (object)i : s;
		}

		/// <summary>
		/// Line diff built on a longest-common-subsequence table. common[i, j] holds the LCS length
		/// of a[i..] and b[j..]; the extra last row and column stay 0.
		/// </summary>
		static string Diff(string before, string after)
		{
			// TrimEnd drops the trailing newline, so a final empty line does not count as a line.
			var a = before.TrimEnd().Split('\n');
			var b = after.TrimEnd().Split('\n');
			var common = new int[a.Length + 1, b.Length + 1];
			for (int i = a.Length - 1; i >= 0; i--)
				for (int j = b.Length - 1; j >= 0; j--)
					common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
			var sb = new StringBuilder();
			// Equal lines are skipped. Otherwise an addition is written when skipping b[j] keeps
			// at least as long a common run as skipping a[i], so additions come first on a tie.
			// For example, a = [x, y] and b = [x, z] give "+ z" then "- y".
			for (int i = 0, j = 0; i < a.Length || j < b.Length;) {
				if (i < a.Length && j < b.Length && a[i] == b[j]) {
					i++;
					j++;
				} else if (j < b.Length && (i == a.Length || common[i, j + 1] >= common[i + 1, j]))
					sb.AppendLine("+ " + b[j++]);
				else
					sb.AppendLine("- " + a[i++]);
			}
			// Identical screens still print one line, so every command gets visible output.
			return sb.Length == 0 ? "(no change)" + Environment.NewLine : sb.ToString();
		}
	}
}
