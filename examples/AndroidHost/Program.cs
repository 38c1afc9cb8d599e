// The start: does what Android does for an installed app. It launches the activity named on the
// command line (default WhatNote.Droid.MainActivity), optionally with an intent (--view URI,
// --send TEXT), prints the screen whenever the app is idle and reads commands from standard input
// until `quit` or the end of input. The app's log goes to standard error, as to Android's logcat.
using System;
using System.IO;
using Android.Content;
using Android.Host;

TextWriter screen = Console.Out;
Console.SetOut(Console.Error);

string activity = AndroidHost.DefaultActivity;
Intent intent = null;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--view" && i + 1 < args.Length)
	{
		intent = AndroidHost.ViewIntent(args[++i]);
	}
	else if (args[i] == "--send" && i + 1 < args.Length)
	{
		intent = AndroidHost.SendIntent(args[++i]);
	}
	else
	{
		activity = args[i];
	}
}

var host = AndroidHost.Start(activity, intent);
screen.Write(host.Screen);
string line;
while (!host.IsFinished && (line = Console.ReadLine()) != null)
{
	if (line.Trim() == "quit")
	{
		break;
	}
	screen.WriteLine("$ " + line);
	screen.Write(host.Do(line));
}
host.Stop();
