using System;
using System.IO;
using UnityEngine;

/// <summary>
/// dotnet run --project player [save folder]: starts the game and reads typed commands, one a line:
/// wait S, click NAME, tap X Y, drag X Y DX DY, back, show. The end of input ends the program.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Engine.LogSink = line => Console.Error.WriteLine(line);
		Player.Start(args.Length > 0 ? args[0] : "save");
		string line;
		while (!Application.isQuitting && (line = Console.ReadLine()) != null)
		{
			if (!Player.Execute(line, Console.Out)) Console.WriteLine("unknown command: " + line);
		}
		PlayerPrefs.Save();
		return 0;
	}
}
