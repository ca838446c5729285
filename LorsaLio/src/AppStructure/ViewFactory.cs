using Mopups.Pages;

namespace LorsaLio.AppStructure;

/// <summary>
/// Builds pages, popups and content views from view model types through one registration map.
/// </summary>
public static class ViewFactory
{
	/// <summary>
	/// Keyed by view model type and valued by view type. Each view model maps to at most one view,
	/// but one view type may appear under several keys.
	/// </summary>
	private static readonly Dictionary<Type, Type> TypeDictionary = new();

    /// <summary>
    /// Gets a BaseViewModel corresponding to a Page or ContentView
    /// </summary>
    /// <param name="viewType">The Page or ContentView</param>
    public static BaseViewModel ViewModelFor(Type viewType)
    {
        if (viewType == null)
        {
            throw new ArgumentNullException(nameof(viewType));
        }

        // Reverse lookup scans the values. If several view models share this view, the first one
        // enumerated wins; null is returned when none match.
        return TypeDictionary
            .Where(pair => pair.Value == viewType)
            .Select(pair => (BaseViewModel)Activator.CreateInstance(pair.Key))
            .FirstOrDefault();
    }
    
    /// <exception cref="ArgumentNullException"></exception>
    public static Page ViewFor(Type viewModelType)
    {
        if (viewModelType == null)
        {
            throw new ArgumentNullException(nameof(viewModelType));
        }


        // Unlike CreatePage, an unregistered type gives null, and the page is returned without a
        // BindingContext.
        if (TypeDictionary.ContainsKey(viewModelType))
        {
            var viewType = TypeDictionary[viewModelType];
            return (Page)Activator.CreateInstance(viewType);
        }

        return null;
    }

    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    public static Page CreatePage(Type viewModelType)
    {
        if (viewModelType == null)
            throw new ArgumentNullException(nameof(viewModelType));


        if (TypeDictionary.TryGetValue(viewModelType, out var pageType))
        {
            // Activator needs a public parameterless constructor on both the page type and the
            // view model type.
            var page = (Page)Activator.CreateInstance(pageType);
            var viewModel = (BaseViewModel)Activator.CreateInstance(viewModelType);
            // Navigation must be set before binding so the view model can navigate from this page.
            viewModel.Navigation = new ViewModelNavigation(page);
            page.BindingContext = viewModel;
            return page;
        }

        throw new InvalidOperationException("Unknown View for ViewModelType");
    }

    /// <summary>
    /// Creates a ContentView based on the given viewModelType, if it exists, and binds it with a new instance of the ViewModel
    /// </summary>
    /// <param name="viewModelType">The ViewModel associated with the desired ContentView</param>
    /// <param name="navigation">The ContentView's new ViewModel's link to the Navigation page</param>
    /// <exception cref="ArgumentNullException">If viewModelType is null</exception>
    /// <exception cref="InvalidOperationException">If this ViewModel maps to no ContentView</exception>
    public static ContentView CreateContentView(Type viewModelType, ViewModelNavigation navigation)
    {
        if (viewModelType == null)
        {
            throw new ArgumentNullException(nameof(viewModelType));
        }


        if (TypeDictionary.TryGetValue(viewModelType, out var contentViewType))
        {
            var view = (ContentView)Activator.CreateInstance(contentViewType);
            var viewModel = (BaseViewModel)Activator.CreateInstance(viewModelType);
            // A ContentView is not a Page, so it shares the navigation handed over by its host
            // instead of getting its own.
            viewModel.Navigation = navigation;
            view.BindingContext = viewModel;
            return view;
        }

        throw new InvalidOperationException("Unknown View for ViewModelType");
    }

    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    public static Page CreatePage(BaseViewModel viewModel)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }


        if (TypeDictionary.TryGetValue(viewModel.GetType(), out var pageType))
        {
            var page = (Page)Activator.CreateInstance(pageType);
            // Overwrites any Navigation the existing view model already had with one tied to the
            // new page.
            viewModel.Navigation = new ViewModelNavigation(page);
            page.BindingContext = viewModel;
            return page;
        }

        throw new InvalidOperationException("Unknown View for ViewModel object");
    }

    public static PopupPage CreatePopupPage(BaseViewModel viewModel)
    {
	    // Throws InvalidCastException if the registered view is not a PopupPage.
	    return (PopupPage)CreatePage(viewModel);
    }

    /// <summary>
    /// Creates a ContentView based on the given viewModel, if it exists, and binds it
    /// </summary>
    /// <param name="viewModel">The ViewModel associated with the desired ContentView</param>
    /// <param name="navigation">The ContentView's ViewModel's link to the Navigation page</param>
    /// <exception cref="ArgumentNullException">If viewModel is null</exception>
    /// <exception cref="InvalidOperationException">If this ViewModel maps to no ContentView</exception>
    public static ContentView CreateContentView(BaseViewModel viewModel, ViewModelNavigation navigation)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }


        if (TypeDictionary.TryGetValue(viewModel.GetType(), out var contentViewType))
        {
            // Throws InvalidCastException if this view model was registered with a Page instead of
            // a ContentView.
            var view = (ContentView)Activator.CreateInstance(contentViewType);
            viewModel.Navigation = navigation;
            view.BindingContext = viewModel;
            return view;
        }

        throw new InvalidOperationException("Unknown View for ViewModel object");
    }

    public static Page CreatePage<TViewModel>() where TViewModel : BaseViewModel
    {
        return CreatePage(typeof (TViewModel));
    }

	public static PopupPage CreatePopupPage<TViewModel>() where TViewModel : BaseViewModel
	{
		return (PopupPage) CreatePage(typeof (TViewModel));
	}

    /// <summary>
    /// Creates a ContentView mapped to the given ViewModel and binds it
    /// </summary>
    /// <typeparam name="TViewModel">The ViewModel associated with the desired ContentView</typeparam>
    /// <param name="navigation">The ContentView's ViewModel's link to the Navigation page</param>
    public static ContentView CreateContentView<TViewModel>(ViewModelNavigation navigation) where TViewModel : BaseViewModel
    {
        return CreateContentView(typeof(TViewModel), navigation);
    }

    public static void RegisterPage<TView, TViewModel>() where TView : Page where TViewModel : BaseViewModel
    {
        // Registering the same view model again replaces its view. Pages and content views share
        // one map.
        TypeDictionary[typeof(TViewModel)] = typeof(TView);
    }

    /// <summary>
    /// Registers a mapping between a given ContentView and ViewModel to facilitate binding
    /// </summary>
    /// <typeparam name="TView">The ContentView to associate to TViewModel</typeparam>
    /// <typeparam name="TViewModel">The ViewModel to associate to TView</typeparam>
    public static void RegisterContentView<TView, TViewModel>() where TView : ContentView where TViewModel : BaseViewModel
    {
        TypeDictionary[typeof(TViewModel)] = typeof(TView);
    }
}
