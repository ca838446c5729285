// Stands in for MAUI's Android platform layer: the handlers of the application (a quit request
// finishes the activity), the window and the pages (so they count as shown; the navigation page's
// handler finishes each push and pop), the window's creation by the activity, and the alert,
// action-sheet and prompt dialogs, answered by the user through the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace StandInPhone
{
    /// <summary>A handler without a native view; a navigation page's handler completes navigation at once.</summary>
    public sealed class PhoneHandler : IViewHandler
    {
        public PhoneHandler(IMauiContext context)
        {
            MauiContext = context;
        }

        public IMauiContext MauiContext { get; private set; }

        public IElement VirtualView { get; private set; }

        IView IViewHandler.VirtualView => VirtualView as IView;

        /// <summary>
        /// PlatformView and ContainerView are always null, unlike a MAUI Android handler, which
        /// creates a native Android view for its element.
        /// </summary>
        public object PlatformView => null;

        public object ContainerView => null;

        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

        public void SetVirtualView(IElement view) => VirtualView = view;

        /// <summary>
        /// Every property change is ignored here, whereas a real MAUI handler maps the changed
        /// property onto its native view.
        /// </summary>
        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object args = null)
        {
            if (command == nameof(IStackNavigation.RequestNavigation) && VirtualView is IStackNavigation navigation)
            {
                var request = (NavigationRequest)args;
                foreach (Page page in request.NavigationStack.OfType<Page>())
                {
                    PhoneWindow.GiveHandler(page, MauiContext);
                }

                // The new stack is reported finished before Invoke returns, whereas MAUI's Android
                // navigation handler reports it only after its platform navigation has completed.
                navigation.NavigationFinished(request.NavigationStack);
            }
            else if (command == "Terminate" && VirtualView is IApplication)
            {
                // Application.Quit: MAUI's Android application handler finishes the activity.
                PhoneWindow.Activity?.Finish();
            }
        }

        public void DisconnectHandler() => VirtualView = null;

        /// <summary>
        /// Nothing is measured or arranged: the desired size is always zero and PlatformArrange
        /// does nothing, unlike a real handler that measures and lays out its native view.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

        public void PlatformArrange(Rect frame)
        {
        }
    }

    /// <summary>The app's window on the phone, created as MauiAppCompatActivity.OnCreate does.</summary>
    public static class PhoneWindow
    {
        public static Android.App.Activity Activity { get; private set; }

        public static Window Current { get; private set; }

        public static IMauiContext Context { get; private set; }

        /// <summary>Gives the MAUI application its handler, as MauiApplication.OnCreate does.</summary>
        internal static void AttachApplication(IServiceProvider services)
        {
            var application = services.GetRequiredService<IApplication>();
            Context = new MauiContext(new PhoneServices(services));
            ((Element)application).Handler = new PhoneHandler(Context);
        }

        /// <summary>Creates the app's window and shows its page.</summary>
        internal static void Create(Android.App.Activity activity)
        {
            Activity = activity;
            var application = (IApplication)Microsoft.Maui.Controls.Application.Current;
            Window window = (Window)application.CreateWindow(new ActivationState(Context));
            Current = window;
            window.Handler = new PhoneHandler(Context);
            GiveHandler(window.Page, Context);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            ((IWindow)window).Resumed();
        }

        /// <summary>The page the user sees: the top modal page, else the navigation page's top page.</summary>
        public static Page ShownPage
        {
            get
            {
                Window window = Current;
                if (window == null)
                {
                    return null;
                }

                Page page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
                while (true)
                {
                    switch (page)
                    {
                        case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                            page = navigationPage.CurrentPage;
                            break;
                        case FlyoutPage flyoutPage:
                            page = flyoutPage.Detail;
                            break;
                        default:
                            return page;
                    }
                }
            }
        }

        internal static void GiveHandler(Page page, IMauiContext context)
        {
            if (page == null)
            {
                return;
            }

            if (page.Handler == null)
            {
                page.Handler = new PhoneHandler(context);
            }

            if (page is NavigationPage navigationPage)
            {
                foreach (Page inStack in ((INavigationPageController)navigationPage).Pages)
                {
                    GiveHandler(inStack, context);
                }
            }
        }
    }

    /// <summary>A dialog the app shows (MAUI alert, action sheet or prompt) waiting for the user's answer.</summary>
    public sealed class PhoneDialog
    {
        private readonly Func<string, bool> answer;

        internal PhoneDialog(string title, string message, IEnumerable<string> buttons, Func<string, bool> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            this.answer = answer;
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public override string ToString()
        {
            string head = string.Join(": ", new[] { Title, Message }.Where(t => !string.IsNullOrEmpty(t)));
            return head + " [" + string.Join(" | ", Buttons) + "]";
        }

        /// <summary>Answers with a button's text (a prompt takes any text); false if it is no answer here.</summary>
        public bool Answer(string text)
        {
            return answer(text);
        }
    }

    public static class PhoneDialogs
    {
        private static readonly List<PhoneDialog> shown = new List<PhoneDialog>();

        /// <summary>Shown dialogs, the last one on top.</summary>
        public static List<PhoneDialog> Shown
        {
            get
            {
                lock (shown)
                {
                    return new List<PhoneDialog>(shown);
                }
            }
        }

        /// <summary>
        /// No native dialog appears, unlike MAUI on Android, which shows an AlertDialog. The task
        /// stays pending until an answer that choose accepts removes this dialog from the list, so
        /// a second answer to the same dialog returns false.
        /// </summary>
        internal static Task<T> Show<T>(string title, string message, IEnumerable<string> buttons, Func<string, (bool Valid, T Result)> choose)
        {
            var result = new TaskCompletionSource<T>();
            PhoneDialog dialog = null;
            dialog = new PhoneDialog(title, message, buttons, text =>
            {
                var (valid, value) = choose(text);
                lock (shown)
                {
                    if (!valid || !shown.Remove(dialog))
                    {
                        return false;
                    }
                }

                result.SetResult(value);
                return true;
            });
            lock (shown)
            {
                shown.Add(dialog);
            }

            PhoneState.Report("alert", dialog.ToString());
            return result.Task;
        }

        internal static Task<bool> Alert(Page page, AlertArguments arguments)
        {
            return Show(arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel }, text =>
                Same(text, arguments.Accept) ? (true, true) : Same(text, arguments.Cancel) ? (true, false) : (false, false));
        }

        internal static Task<string> ActionSheet(Page page, ActionSheetArguments arguments)
        {
            var buttons = arguments.Buttons.Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(b => b != null).ToList();
            return Show(arguments.Title, null, buttons, text =>
            {
                string chosen = buttons.FirstOrDefault(b => Same(text, b));
                return (chosen != null, chosen);
            });
        }

        internal static Task<string> Prompt(Page page, PromptArguments arguments)
        {
            // A real prompt has an input field. Here any text that does not match the cancel
            // button counts as the entered text, so answering with the accept button's label
            // returns that label as the input.
            return Show(arguments.Title, arguments.Message, new[] { arguments.Accept + " <text>", arguments.Cancel }, text =>
                Same(text, arguments.Cancel) ? (true, (string)null) : (true, text));
        }

        private static bool Same(string a, string b)
        {
            return b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>The app's services plus the keyed dialog delegates MAUI asks the platform for.</summary>
    internal sealed class PhoneServices : IServiceProvider, IKeyedServiceProvider
    {
        private readonly IServiceProvider services;

        private readonly Dictionary<(Type, string), object> dialogs = new Dictionary<(Type, string), object>
        {
            [(typeof(Func<Page, AlertArguments, Task<bool>>), "Microsoft.Maui.Controls.DisplayAlert")] =
                (Func<Page, AlertArguments, Task<bool>>)PhoneDialogs.Alert,
            [(typeof(Func<Page, ActionSheetArguments, Task<string>>), "Microsoft.Maui.Controls.DisplayActionSheet")] =
                (Func<Page, ActionSheetArguments, Task<string>>)PhoneDialogs.ActionSheet,
            [(typeof(Func<Page, PromptArguments, Task<string>>), "Microsoft.Maui.Controls.DisplayPrompt")] =
                (Func<Page, PromptArguments, Task<string>>)PhoneDialogs.Prompt,
        };

        public PhoneServices(IServiceProvider services)
        {
            this.services = services;
        }

        public object GetService(Type serviceType)
        {
            return services.GetService(serviceType);
        }

        public object GetKeyedService(Type serviceType, object serviceKey)
        {
            if (serviceKey is string key && dialogs.TryGetValue((serviceType, key), out object dialog))
            {
                return dialog;
            }

            return (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
        }

        public object GetRequiredKeyedService(Type serviceType, object serviceKey)
        {
            return GetKeyedService(serviceType, serviceKey)
                ?? throw new InvalidOperationException("No service for type '" + serviceType + "' has been registered.");
        }
    }
}
