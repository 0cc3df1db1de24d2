// Stand-in for the phone's screen: what the current page shows (its visible elements, the views
// of list items made from their templates, the toolbar items and the alerts), and the user's
// touches on it: tap a text, type into a field, go back.
using System.Runtime.CompilerServices;

namespace Device
{
    public sealed partial class Phone
    {
        private readonly ConditionalWeakTable<ItemsView, Tuple<List<object>, List<View>>> itemViews = new();

        public Page? CurrentPage => Window?.Page is Shell shell ? shell.CurrentPage : Window?.Page;

        /// <summary>The alerts still waiting for a button.</summary>
        public List<Alert> OpenAlerts
        {
            get
            {
                lock (Alerts)
                    return Alerts.Where(a => !a.Answer.Task.IsCompleted).ToList();
            }
        }

        /// <summary>The visible elements of the current page, in order, with the items of its lists.</summary>
        public List<Element> Elements()
        {
            var elements = new List<Element>();
            if (CurrentPage is Page page)
                Walk(page, elements);
            return elements;
        }

        private void Walk(Element element, List<Element> elements)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            elements.Add(element);
            if (element is ItemsView list)
            {
                var views = ItemViews(list);
                if (views.Count == 0 && list.EmptyView is View empty)
                {
                    // The platform shows the empty view inside the list, in the list's binding context.
                    empty.Parent ??= list;
                    Walk(empty, elements);
                }
                else if (views.Count == 0 && list.EmptyView is string text)
                    elements.Add(new Label { Text = text });
                foreach (var view in views)
                    Walk(view, elements);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, elements);
        }

        /// <summary>The views of a list's items, made from its template with the item as their binding context.</summary>
        public List<View> ItemViews(ItemsView list)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (itemViews.TryGetValue(list, out var made) && made.Item1.SequenceEqual(items))
                return made.Item2;
            var views = new List<View>();
            foreach (var item in items)
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                view.Parent = list;
                views.Add(view);
            }
            itemViews.AddOrUpdate(list, Tuple.Create(items, views));
            return views;
        }

        /// <summary>What an element shows as text: a label's text, a button's, a field's placeholder and value.</summary>
        public static string? TextOf(Element element) => element switch
        {
            Label { FormattedText: FormattedString formatted } => string.Concat(formatted.Spans.Select(s => s.Text)),
            Label label => label.Text,
            Button button => button.Text,
            SearchBar search => $"{search.Placeholder}: {search.Text}",
            Entry entry => $"{entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text)}",
            Editor editor => $"{editor.Placeholder}: {editor.Text}",
            Picker picker => $"{picker.Title}: {picker.SelectedItem}",
            _ => null,
        };

        /// <summary>
        /// Taps what shows the text: a button of the oldest open alert, a toolbar item, a button,
        /// or the nearest view under the text that answers taps.
        /// </summary>
        public bool Tap(string text)
        {
            if (OpenAlerts.FirstOrDefault() is Alert alert && (alert.Accept == text || alert.Cancel == text))
                return alert.Answer.TrySetResult(alert.Accept == text);
            if (CurrentPage?.ToolbarItems.FirstOrDefault(t => t.Text?.Contains(text, StringComparison.OrdinalIgnoreCase) == true) is ToolbarItem toolbarItem)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return true;
            }
            if (Window?.Page is Shell shell && shell.CurrentItem?.Items.FirstOrDefault(t => t.Title == text) is ShellSection tab)
            {
                shell.CurrentItem.CurrentItem = tab;
                return true;
            }
            // What shows exactly the text comes before what only holds it.
            var element = Elements().Where(e => TextOf(e) is string shown && shown.Contains(text, StringComparison.OrdinalIgnoreCase) && e is not InputView)
                .OrderBy(e => TextOf(e) == text ? 0 : 1).FirstOrDefault();
            return element != null && Tap(element);
        }

        public bool Tap(Element element)
        {
            if (element is Button button)
            {
                if (!button.IsEnabled)
                    return false;
                button.SendClicked();
                return true;
            }
            for (var current = element; current != null; current = current.Parent)
                if (current is View view && DeviceTaps.Tap(view))
                    return true;
            return false;
        }

        /// <summary>Types into the field whose placeholder (or picker title) holds the name; a picker takes the item that shows the text.</summary>
        public bool Type(string field, string text)
        {
            // A field named exactly so comes before one whose name only holds the text; a field
            // with no name of its own takes the label just above it.
            var elements = Elements();
            var labelled = elements.SkipWhile(e => !(e is Label label && label.Text == field)).Skip(1).FirstOrDefault(e => e is InputView);
            if (labelled is InputView input)
            {
                input.Text = text;
                return true;
            }
            foreach (var element in elements.OrderBy(e => Name(e) == field ? 0 : 1))
            {
                switch (element)
                {
                    case SearchBar search when search.Placeholder?.Contains(field, StringComparison.OrdinalIgnoreCase) == true:
                        search.Text = text;
                        return true;
                    case Entry entry when entry.Placeholder?.Contains(field, StringComparison.OrdinalIgnoreCase) == true:
                        entry.Text = text;
                        return true;
                    case Editor editor when editor.Placeholder?.Contains(field, StringComparison.OrdinalIgnoreCase) == true:
                        editor.Text = text;
                        return true;
                    case Picker picker when picker.Title?.Contains(field, StringComparison.OrdinalIgnoreCase) == true:
                        var index = picker.ItemsSource?.Cast<object>().ToList().FindIndex(i => i.ToString()!.Contains(text, StringComparison.OrdinalIgnoreCase)) ?? -1;
                        picker.SelectedIndex = index;
                        return index >= 0;
                }
            }
            return false;
        }

        private static string? Name(Element element) => element switch
        {
            SearchBar search => search.Placeholder,
            Entry entry => entry.Placeholder,
            Editor editor => editor.Placeholder,
            Picker picker => picker.Title,
            _ => null,
        };

        /// <summary>The back button: the page's own back command, else the previous page.</summary>
        public async Task BackAsync()
        {
            if (CurrentPage is Page page && Shell.GetBackButtonBehavior(page)?.Command is System.Windows.Input.ICommand command)
                command.Execute(null);
            else if (Shell.Current?.Navigation.NavigationStack.Count > 1)
                await Shell.Current.Navigation.PopAsync();
        }
    }
}
