/*
 * Builds the MAUI app with App as its root and the Community Toolkit registered.
 */
using Microsoft.Extensions.Logging;
using CommunityToolkit.Maui;

namespace FlickerFusionApp;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
		;

		return builder.Build();
	}
}
