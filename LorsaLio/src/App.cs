namespace LorsaLio
{
    /// <summary>
    /// The application class the library's MauiProgram names; the app itself has its own.
    /// </summary>
    public class App : Application
    {
    }
}
