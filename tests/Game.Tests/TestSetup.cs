using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in, the factories and the game's singletons are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class CheckoutResources
{
	/// <summary>
	/// Points the engine at the checkout's Resources folder before any test runs, as the engine
	/// does not find it from a test build made outside the checkout (--artifacts-path).
	/// </summary>
	[ModuleInitializer]
	internal static void Use()
	{
		Engine.ResourcesRoot = Folder();
	}

	static string Folder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Resources"));
	}
}
