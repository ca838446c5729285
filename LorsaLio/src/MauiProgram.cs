/*
 * Builds the MAUI application with App as its root and no other services registered.
 */
using Microsoft.Extensions.Logging;

namespace LorsaLio
{
  public static class MauiProgram
  {
    public static MauiApp CreateMauiApp()
    {
      var builder = MauiApp.CreateBuilder();

      builder.UseMauiApp<App>();

      return builder.Build();
    }
  }
}
