// The start: does Unity's part for GameCenterAchievement. It builds the scene's objects, runs frames,
// and hands each typed line (a public method of the script and its arguments) to the script.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Program
/// </summary>
public static class Program
{
	/// <summary>
	/// Six hundred frames at the stub's 1/60 s each make ten seconds of game time. Short waits and
	/// callbacks posted to later frames can run in that time before the next command is read.
	/// </summary>
	private const int FramesPerCommand = 600;

	public static void Main()
	{
		new GameObject("Game").AddComponent<Game>();
		new GameObject("CommonScreenObject").AddComponent<CommonScreenObject>();
		// AddComponent runs Awake at once, and ViewController's Awake finds CommonScreenObject by
		// name, so that object must be created before this one.
		new GameObject("ViewController").AddComponent<ViewController>();
		new GameObject("ShopMenuController").AddComponent<ShopMenuController>();
		new GameObject("Anchor_centre");
		GameCenterAchievement script = new GameObject("GameCenterAchievement").AddComponent<GameCenterAchievement>();
		Program.RunFrames();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Only public instance methods declared on GameCenterAchievement itself count as
			// commands. An empty line or an unknown name prints NO SUCH COMMAND, and the tests use
			// that line as a marker.
			MethodInfo method = (words.Length > 0) ? typeof(GameCenterAchievement).GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly) : null;
			if (method == null)
			{
				Console.WriteLine("NO SUCH COMMAND: " + line);
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			try
			{
				for (int i = 0; i < parameters.Length; i++)
				{
					// Words after the name are converted in order to each parameter's type, so
					// "LoadAllCloudData true" passes true. Missing words take the parameter's
					// default value, and extra words are ignored.
					arguments[i] = (i + 1 < words.Length) ? Convert.ChangeType(words[i + 1], parameters[i].ParameterType) : parameters[i].DefaultValue;
				}
				method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
			}
			Program.RunFrames();
		}
	}

	private static void RunFrames()
	{
		for (int i = 0; i < Program.FramesPerCommand; i++)
		{
			MonoBehaviour.RunFrame();
		}
	}
}
