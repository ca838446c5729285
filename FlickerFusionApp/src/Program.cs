/*
 * iOS entry point: starts UIKit with AppDelegate as the application delegate.
 */
using ObjCRuntime;
using UIKit;

namespace FlickerFusionApp;

public class Program
{
	public static void Main(string[] args)
	{
		UIApplication.Main(args, null, typeof(AppDelegate));
	}
}
