/*
 * Provides a text entry with a filtered suggestion list under it and an optional search button,
 * driven by bindable properties that a page can bind. Text typed into the entry is copied into
 * Text, whose change callback calls FilterItems, which refills FilteredSuggestions from
 * Suggestions and toggles the list's visibility. Picking a suggestion sets SelectedItem, may write
 * its search string back into the entry, empties and hides the list, and runs SelectedCommand and,
 * if asked, SearchCommand. Most handlers route exceptions through
 * ApplicationHelpers.HandleException, returning quietly when it answers true and rethrowing
 * otherwise.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace LorsaLio.Controls
{
    public partial class AutoCompleteView
    {
        /// <summary>
        /// Backing fields for the appearance properties below; they are plain fields, not bindable
        /// properties, so change notice comes only from their setters calling OnPropertyChanged.
        /// </summary>
        private Style entryStackLayoutStyle;
        private Style entryStyle;
        private Style suggestionListStyle;
        private DataTemplate suggestionHeaderTemplate;
        private DataTemplate suggestionItemDataTemplate;

        /// <summary>
        /// When true, picking a suggestion also runs SearchCommand, but only on the path where
        /// UpdateTextUponSelection is also true.
        /// </summary>
        public static readonly BindableProperty ExecuteOnSuggestionClickProperty =
            BindableProperty.Create("ExecuteOnSuggestionClick", typeof(bool), typeof(AutoCompleteView), false, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create("Placeholder", typeof(string), typeof(AutoCompleteView), string.Empty, BindingMode.OneWay, propertyChanged: PlaceHolderChanged);

        public static readonly BindableProperty SearchCommandProperty =
            BindableProperty.Create("SearchCommand", typeof(ICommand), typeof(AutoCompleteView), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedCommandProperty =
            BindableProperty.Create("SelectedCommand", typeof(ICommand), typeof(AutoCompleteView), null, BindingMode.TwoWay);

        /// <summary>
        /// SelectedItemChanged writes the chosen item's search string into the entry, unless
        /// UpdateTextUponSelection is false.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(IAutoCompleteSearchObject), typeof(AutoCompleteView), null, BindingMode.OneWay, propertyChanged: SelectedItemChanged);

        public static readonly BindableProperty ShowSearchProperty =
            BindableProperty.Create("ShowSearchButton", typeof(bool), typeof(AutoCompleteView), true, BindingMode.OneWay, propertyChanged: ShowSearchChanged);

        /// <summary>
        /// Suggestions is the full source list; FilteredSuggestions is the subset shown. A new list
        /// goes through SuggestionsChanged, which moves the CollectionChanged subscription from the
        /// old list to the new one.
        /// </summary>
        public static readonly BindableProperty SuggestionsProperty =
            BindableProperty.Create("Suggestions", typeof(ObservableCollection<IAutoCompleteSearchObject>), typeof(AutoCompleteView), null, BindingMode.TwoWay, propertyChanged: SuggestionsChanged);

        /// <summary>
        /// Text acts as the filter: each change to the stored value runs FilterItems through
        /// TextChanged. Setting the same string again raises no change and so no refilter.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(AutoCompleteView), string.Empty, BindingMode.OneWay, propertyChanged: TextChanged);

        public static readonly BindableProperty UpdateTextUponSelectionProperty =
            BindableProperty.Create("UpdateTextUponSelection", typeof(bool), typeof(AutoCompleteView), true, BindingMode.OneWay, propertyChanged: UpdateTextUponSelectionChanged);

        public AutoCompleteView()
        {
            // Created before InitializeComponent, so the collection is never null while the markup
            // loads or afterwards; the list then starts visible.
            this.FilteredSuggestions = new ObservableCollection<IAutoCompleteSearchObject>();
            this.InitializeComponent();
            this.DisplayListbox(true);
        }

        /// <summary>
        /// Get-only: the same instance lives as long as the view and is only cleared and refilled,
        /// so anything bound to it sees item changes rather than a new collection.
        /// </summary>
        public ObservableCollection<IAutoCompleteSearchObject> FilteredSuggestions { get; }

        #region Properties

        public bool ExecuteOnSuggestionClick
        {
            get
            {
                return (bool)GetValue(AutoCompleteView.ExecuteOnSuggestionClickProperty);
            }

            set => SetValue(AutoCompleteView.ExecuteOnSuggestionClickProperty, value);
        }

        public string Placeholder
        {
            get
            {
                return (string)GetValue(AutoCompleteView.PlaceholderProperty);
            }

            set => SetValue(AutoCompleteView.PlaceholderProperty, value);
        }

        public ICommand SearchCommand
        {
            get
            {
                return (ICommand)GetValue(AutoCompleteView.SearchCommandProperty);
            }

            set => SetValue(AutoCompleteView.SearchCommandProperty, value);
        }

        public ICommand SelectedCommand
        {
            get
            {
                return (ICommand)GetValue(AutoCompleteView.SelectedCommandProperty);
            }

            set => SetValue(AutoCompleteView.SelectedCommandProperty, value);
        }

        public IAutoCompleteSearchObject SelectedItem
        {
            get
            {
                return (IAutoCompleteSearchObject)GetValue(AutoCompleteView.SelectedItemProperty);
            }

            set
            {
                SetValue(AutoCompleteView.SelectedItemProperty, value);

                // Clearing also drops the list's own selection, but only when SelectedItem is set
                // through this property, not when a binding writes SelectedItemProperty directly.
                if (value == null)
                {
                    lstSuggestions.SelectedItem = null;
                }
            }
        }

        public bool ShowSearchButton
        {
            get
            {
                return (bool)GetValue(AutoCompleteView.ShowSearchProperty);
            }

            set => SetValue(AutoCompleteView.ShowSearchProperty, value);
        }

        /// <summary>
        /// Plain property: raising PropertyChanged lets bindings that read it update, but having no
        /// BindableProperty it cannot be a binding target.
        /// </summary>
        public Style EntryStackLayoutStyle
        {
            get => this.entryStackLayoutStyle;
            set
            {
                this.entryStackLayoutStyle = value;
                this.OnPropertyChanged("EntryStackLayoutStyle");
            }
        }

        public Style EntryStyle
        {
            get => this.entryStyle;
            set
            {
                this.entryStyle = value;
                this.OnPropertyChanged("EntryStyle");
            }
        }

        public Style SuggestionListStyle
        {
            get => this.suggestionListStyle;
            set
            {
                this.suggestionListStyle = value;
                this.OnPropertyChanged("SuggestionListStyle");
            }
        }

        public DataTemplate SuggestionHeaderTemplate
        {
            get => this.suggestionHeaderTemplate;
            set
            {
                this.suggestionHeaderTemplate = value;
                this.OnPropertyChanged("SuggestionHeaderTemplate");
            }
        }

        public DataTemplate SuggestionItemDataTemplate
        {
            get => this.suggestionItemDataTemplate;
            set
            {
                this.suggestionItemDataTemplate = value;
                this.OnPropertyChanged("SuggestionItemDataTemplate");
            }
        }

        public ObservableCollection<IAutoCompleteSearchObject> Suggestions
        {
            get
            {
                return (ObservableCollection<IAutoCompleteSearchObject>)GetValue(AutoCompleteView.SuggestionsProperty);
            }

            set
            {
                // Bindings write SuggestionsProperty through SetValue and skip this setter;
                // SuggestionsChanged calls back into it so the steps below run either way. On that
                // nested call SetValue stores an equal value and raises nothing, which ends the
                // recursion.
                SetValue(AutoCompleteView.SuggestionsProperty, value);
                // Setting a space and then empty text makes the entry's text change even when it
                // was already empty, so handlers of that change run at least once for the new
                // suggestions; it also discards whatever the user had typed.
                entText.Text = " ";
                entText.Text = "";
                // Later adds or removes in the collection refilter against the current Text. The
                // handler is removed first, so the second pass through SuggestionsChanged leaves
                // one subscription; a null list has none.
                if (this.Suggestions != null)
                {
                    this.Suggestions.CollectionChanged -= this.SuggestionsCollectionChanged;
                    this.Suggestions.CollectionChanged += this.SuggestionsCollectionChanged;
                }
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(AutoCompleteView.TextProperty);
            }

            set => SetValue(AutoCompleteView.TextProperty, value);
        }

        /// <summary>
        /// The inner entry; PlaceHolderChanged reaches it through this property to set its
        /// placeholder.
        /// </summary>
        public Entry TextEntry => entText;

        public bool UpdateTextUponSelection
        {
            get
            {
                return (bool)GetValue(AutoCompleteView.UpdateTextUponSelectionProperty);
            }

            set => SetValue(AutoCompleteView.UpdateTextUponSelectionProperty, value);
        }

        #endregion Properties

        public void ClearSelectedItem()
        {
            // Clears only the list's selection; SelectedItem keeps its value.
            lstSuggestions.SelectedItem = null;
        }

        /// <summary>
        /// Method that takes a search object and returns it's searchable string.
        /// </summary>
        /// <param name="value">
        /// The search object.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Throws exception if the search object is null.
        /// </exception>
        public static string GetSearchString(IAutoCompleteSearchObject value)
        {
            try
            {
                // A null search object lands in the catch below, so the caller gets null when
                // HandleException accepts the error and the ArgumentNullException otherwise.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                return value != null ? value.StringToSearchBy() : value.ToString();
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return null;
                }
                throw;
            }
        }

        public void FilterItems(string filterText)
        {
            try
            {
                // The search button is enabled only for non-empty text, and this runs even when
                // Suggestions is null.
                this.btnSearch.IsEnabled = !string.IsNullOrEmpty(filterText);

                // Matching ignores case and all whitespace: "new  York" becomes "NEWYORK". Null
                // text counts as empty, and the empty string is contained in every candidate, so
                // empty text lists every suggestion.
                var cleanedNewValue = Regex.Replace((filterText ?? string.Empty).ToUpperInvariant(), @"\s+", string.Empty);
                // With Suggestions null nothing below runs, so FilteredSuggestions and the list's
                // visibility stay as they were.
                if (this.Suggestions != null)
                {
                    // Keeps candidates whose normalized string contains the filter, then puts
                    // prefix matches first. With filter "NEWYORK", "New York City" gives
                    // "NEWYORKCITY", which starts with it and comes first; "Old New York" gives
                    // "OLDNEWYORK", which only contains it and follows. OrderByDescending is
                    // stable, so each group keeps the order of Suggestions. A candidate whose
                    // search string is null makes ToUpperInvariant throw, ending the pass in the
                    // catch below.
                    IEnumerable<IAutoCompleteSearchObject> filteredSuggestions =
                        this.Suggestions
                        .Where(x => Regex.Replace(GetSearchString(x).ToUpperInvariant(), @"\s+", string.Empty).Contains(cleanedNewValue))
                        .OrderByDescending(x => Regex.Replace(GetSearchString(x).ToUpperInvariant(), @"\s+", string.Empty).StartsWith(cleanedNewValue));

                    // The query is deferred and reads Suggestions, not FilteredSuggestions, so
                    // clearing before enumerating loses nothing; each Add then raises its own
                    // collection change.
                    this.FilteredSuggestions.Clear();

                    foreach (IAutoCompleteSearchObject suggestion in filteredSuggestions)
                    {
                        this.FilteredSuggestions.Add(suggestion);
                    }

                    // Workaround when the items are filtered but the view does not appear again.
                    this.DisplayListbox(false);

                    if (this.FilteredSuggestions.Count > 0)
                    {
                        // SelectedCommand gets a null parameter here, while the selection handler
                        // passes the SelectionChangedEventArgs, so a command used for both must
                        // accept either.
                        this.SelectedCommand?.Execute(null);

                        // Workaround when the items are filtered but the view does not appear again.
                        this.DisplayListbox(true);
                        this.DisplayListbox(false);
                        this.DisplayListbox(true);
                    }
                    else
                    {
                        // No matches leaves the list hidden.
                        this.DisplayListbox(false);
                    }

                }
            }

            catch (Exception e)
            {
                // HandleException returning true swallows the error and leaves FilteredSuggestions
                // as far as it was filled; false rethrows with the original stack.
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Runs SearchCommand with the current Text only when a command is set and CanExecute
        /// accepts that text; otherwise the click does nothing.
        /// </summary>
        protected void ButtonClicked(object sender, EventArgs args)
        {
            try
            {
                if (this.SearchCommand != null && this.SearchCommand.CanExecute(this.Text))
                {
                    this.SearchCommand.Execute(this.Text);
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        protected void EntryTextChanged(object sender, TextChangedEventArgs args)
        {
            try
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args));
                }

                // Copying into Text triggers TextChanged and so a refilter, but only when the new
                // text differs from the stored value.
                this.Text = args.NewTextValue;
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private void SuggestionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or reset in Suggestions refilters against the current Text,
            // so the shown list follows the source list.
            this.FilterItems(this.Text);
        }

        private void SuggestionCollectionSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args));
                }

                // Anything other than exactly one selected item is ignored; this includes an empty
                // selection, such as the one made when the list's selection is cleared at the end
                // of this method, so that clearing does not act as a new pick.
                if (args.CurrentSelection == null || args.CurrentSelection.Count != 1)
                {
                    return;
                }

                if (args.CurrentSelection[0] is IAutoCompleteSearchObject item)
                {
                    this.SelectedItem = item;
                }
                else
                {
                    // A pick of another type clears SelectedItem through its setter, which also
                    // clears the list's selection.
                    this.SelectedItem = null;
                }

                // With UpdateTextUponSelection false only SelectedItem changes; no command runs
                // and the list keeps its selection.
                if (this.UpdateTextUponSelection)
                {
                    // SelectedItemChanged has usually written the same string already, so this
                    // often changes nothing. The list is emptied and hidden after the text is set,
                    // so a refilter caused by that text change does not leave it showing.
                    this.entText.Text = GetSearchString(args.CurrentSelection[0] as IAutoCompleteSearchObject);

                    this.FilteredSuggestions.Clear();

                    this.DisplayListbox(false);

                    // SelectedCommand runs before the search, so it sees SelectedItem and the new
                    // entry text but an empty FilteredSuggestions.
                    this.SelectedCommand?.Execute(args);

                    // The search gets the current text, as on the search button.
                    if (this.ExecuteOnSuggestionClick && this.SearchCommand != null && this.SearchCommand.CanExecute(this.Text))
                    {
                        this.SearchCommand.Execute(this.Text);
                    }

                    // Clearing the list's selection lets the same item be picked again later,
                    // since picking an item that is already selected raises no selection change;
                    // SelectedItem still holds the choice.
                    this.lstSuggestions.SelectedItem = null;
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void PlaceHolderChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // The bindable Placeholder has no display of its own; it is shown only by
                    // being copied onto the inner entry here.
                    control.TextEntry.Placeholder = (string)newValue;
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void ShowSearchChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // Maps the bool straight onto the search button's visibility; FilterItems
                    // separately controls whether the button is enabled.
                    control.btnSearch.IsVisible = (bool)newValue;
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void SuggestionsChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // The list that is replaced no longer refilters this view.
                    if (oldValue is ObservableCollection<IAutoCompleteSearchObject> oldSuggestions)
                    {
                        // Handlers are matched by target and method, so removing this one from the
                        // old list leaves other subscribers on it untouched.
                        oldSuggestions.CollectionChanged -= control.SuggestionsCollectionChanged;
                    }

                    // Routing through the property setter makes the entry reset and the new
                    // subscription happen for bound values as well as for direct assignments.
                    control.Suggestions = (ObservableCollection<IAutoCompleteSearchObject>)newValue;
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void UpdateTextUponSelectionChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // Writes the value back to the property it came from; the stored value already
                    // equals it, so SetValue raises no further change.
                    control.UpdateTextUponSelection = (bool)newValue;
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void SelectedItemChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // With UpdateTextUponSelection off the entry is left alone, as it is below
                    // when the new item is null; otherwise the entry shows the item's search
                    // string, which changes its text as typing would.
                    if (!control.UpdateTextUponSelection)
                    {
                        return;
                    }

                    IAutoCompleteSearchObject item = newValue as IAutoCompleteSearchObject;

                    if (item != null)
                    {
                        control.entText.Text = AutoCompleteView.GetSearchString(item);
                    }
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        private static void TextChanged(BindableObject obj, object oldValue, object newValue)
        {
            try
            {
                AutoCompleteView control = obj as AutoCompleteView;

                if (control != null)
                {
                    // Runs only when Text really changes, so assigning the same string does not
                    // refilter.
                    control.FilterItems((string)newValue);
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Only sets IsVisible; FilterItems may call it several times in a row, ending visible when
        /// there are matches and hidden when there are none.
        /// </summary>
        private void DisplayListbox(bool show)
        {
            try
            {
                lstSuggestions.IsVisible = show;
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }
    }
}
