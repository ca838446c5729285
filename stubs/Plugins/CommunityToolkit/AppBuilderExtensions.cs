// Stand-in for CommunityToolkit.Maui (not served here): only UseMauiCommunityToolkit(), which the
// app's MauiProgram calls. The app uses no toolkit view, converter or service, so there is nothing
// to register and the builder is returned as it is.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
