// Stand-in for the phone's screen and touch: prints what the current page shows as lines of
// text, and turns a typed line into a tap on an element of the page or of the flyout menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace DaltaDor.Host
{
    public static class Screen
    {
        // Views made from item templates for taps; kept so they stay bound to their items.
        private static readonly List<View> _tappedItemViews = new List<View>();

        // The text of the current screen: title, toolbar, the page's views, the menu, the alert.
        public static string Show(App app) => Phone.MainThread.Run(() =>
        {
            var page = CurrentPage(app);
            var names = Names(page);
            var text = new StringBuilder();
            text.AppendLine("Title: " + page.Title);
            if (page.ToolbarItems.Count > 0)
                text.AppendLine("Toolbar: " + string.Join(" ", page.ToolbarItems.Select(item => "[" + item.Text + "]")));
            foreach (var line in Lines(Content(page), names))
                text.AppendLine(line);

            var flyout = (app.MainPage as FlyoutPage)?.Flyout;
            foreach (var view in Views(Content(flyout)))
            {
                if (view is ListView list)
                    text.AppendLine("Menu: " + string.Join(" | ", Items(list).Select(item => string.Join(" ", Texts(ItemView(list, item))))));
                if (view is Picker picker)
                    text.AppendLine(Describe(picker, Names(flyout)));
            }

            var alert = Phone.PendingAlert;
            if (alert != null)
                text.AppendLine($"Alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]" +
                                (alert.Accept != null ? $" [{alert.Cancel}]" : ""));
            return text.ToString();
        });

        // One typed tap; an alert waiting for an answer takes the line as its answer. Throws when
        // the app failed meanwhile (a phone would have closed it); Phone.Errors has the failures.
        public static void Tap(App app, string line)
        {
            line = line.Trim();
            var errorCount = Phone.Errors.Count;
            if (Phone.PendingAlert != null)
                Phone.Answer(line);
            else if (Phone.MainThread.TryRun(() => PrintProblem(TapOn(app, line), line)))
                Phone.WaitForApp();
            if (Phone.Errors.Count > errorCount)
                throw new InvalidOperationException("The app failed after: " + line, Phone.Errors[errorCount]);
        }

        private static void PrintProblem(string problem, string line)
        {
            if (problem != null)
                Phone.Out.WriteLine(problem + ": " + line);
        }

        // The page on screen: the Detail of a flyout page, the top page of a navigation page.
        public static Page CurrentPage(App app)
        {
            var page = app.MainPage;
            while (true)
            {
                if (page is FlyoutPage flyoutPage)
                    page = flyoutPage.Detail;
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    return page;
            }
        }

        private static string TapOn(App app, string line)
        {
            var pages = new[] { CurrentPage(app), (app.MainPage as FlyoutPage)?.Flyout }.Where(p => p != null).ToList();
            var names = pages.Select(Names).ToList();

            // "Name N": item N of a named list, collection view or picker.
            var space = line.LastIndexOf(' ');
            if (space > 0 && int.TryParse(line.Substring(space + 1), out var index) && index >= 0)
            {
                var named = names.SelectMany(n => n).FirstOrDefault(n => n.Value == line.Substring(0, space)).Key;
                if (named is Picker || named is ListView || named is ItemsView)
                    return TapItem(named, index);
            }

            var byName = names.SelectMany(n => n).FirstOrDefault(n => n.Value == line).Key;
            if (byName != null)
                return IsShown(byName) ? Activate(byName) : "Not shown";

            var views = pages.SelectMany(p => Views(Content(p))).ToList();
            var toolbarItem = pages.SelectMany(p => p.ToolbarItems).FirstOrDefault(item => item.Text == line);
            var button = views.FirstOrDefault(v => v is Button b && b.Text == line);
            if (button != null || toolbarItem != null)
                return Activate(button ?? (Element)toolbarItem);

            foreach (var view in views)
            {
                var items = view is Picker picker ? picker.Items.Select(text => new List<string> { text })
                          : view is ListView list ? Items(list).Select(item => Texts(ItemView(list, item)))
                          : Enumerable.Empty<List<string>>();
                var itemIndex = items.TakeWhile(texts => !texts.Contains(line)).Count();
                if (itemIndex < items.Count())
                    return TapItem(view, itemIndex);
            }

            var image = views.FirstOrDefault(v => FileName(v) is string file &&
                                                  (file == line || Path.GetFileNameWithoutExtension(file) == line));
            return image != null ? Activate(image) : "No such element";
        }

        private static string Activate(Element element)
        {
            if (element is VisualElement visual && !visual.IsEnabled || element is MenuItem menuItem && !menuItem.IsEnabled)
                return "Not enabled";
            switch (element)
            {
                case Button button:
                    // Only Clicked is raised here, where a tap on an Android button also raises
                    // Pressed and Released first.
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return null;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return null;
            }
            // The element itself or its nearest ancestor that takes taps.
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                // The first tap recognizer is taken whatever its NumberOfTapsRequired, so one
                // typed line fires a recognizer that on a phone needs a double tap.
                var recognizer = (current as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (recognizer != null)
                {
                    recognizer.SendTapped((View)current);
                    return null;
                }
            }
            return "Nothing to tap";
        }

        // Item N of a picker (selects it), a list view (taps its row) or a collection view (taps
        // the item's view).
        private static string TapItem(Element list, int index)
        {
            // A picker item is chosen by setting SelectedIndex directly, with no picker dialog as
            // on a phone, and a list row is tapped with no cell passed, where the Android renderer
            // passes the row's cell.
            if (list is Picker picker && index < picker.Items.Count)
                picker.SelectedIndex = index;
            else if (list is ListView listView && index < Items(list).Count)
                listView.NotifyRowTapped(index, null);
            else if (list is ItemsView && index < Items(list).Count)
            {
                // The view tapped is made anew from the item template and is not the one the
                // collection view shows, where a phone's tap lands on the displayed item.
                var view = ItemView(list, Items(list)[index]);
                _tappedItemViews.Add(view);
                return Activate(view);
            }
            else
                return "No such item";
            return null;
        }

        /// <summary>
        /// Only IsVisible counts here, so a view at opacity 0, of zero size or scrolled out of
        /// sight still counts as shown, though a phone user could not see or tap it.
        /// </summary>
        private static bool IsShown(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is VisualElement visual && !visual.IsVisible)
                    return false;
            }
            return true;
        }

        // x:Name fields of the page: non-public fields that hold elements.
        private static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page?.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!field.Name.StartsWith("_") && !field.Name.StartsWith("<") &&
                        field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
                }
            }
            return names;
        }

        private static Element Content(Page page) => (page as ContentPage)?.Content;

        // The visible views of a tree: each with its children, then the next.
        private static IEnumerable<View> Views(Element element)
        {
            if (!(element is View view) || !view.IsVisible)
                yield break;
            yield return view;
            if (view is Layout layout)
            {
                foreach (var child in layout.Children.SelectMany(Views))
                    yield return child;
            }
        }

        private static IEnumerable<string> Lines(Element element, Dictionary<Element, string> names)
        {
            if (!(element is View view) || !view.IsVisible)
                return Enumerable.Empty<string>();
            if (view is ScrollView scrollView)
                return Lines(scrollView.Content, names);
            if (view is ListView || view is ItemsView)
            {
                var name = names.TryGetValue(view, out var listName) ? listName : view.GetType().Name;
                return Items(view).Select((item, i) => $"{name} {i}: {Describe(ItemView(view, item), names)}");
            }
            if (view is Layout<View> layout && !(view is StackLayout stack && stack.Orientation == StackOrientation.Horizontal))
                return layout.Children.SelectMany(child => Lines(child, names));
            var line = Describe(view, names);
            return line.Length > 0 ? new[] { line } : Enumerable.Empty<string>();
        }

        // One view on one line: "Name: " if named, then label text, [button], <image file>.
        private static string Describe(Element element, Dictionary<Element, string> names)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return "";
            string text;
            switch (element)
            {
                case Label label:
                    text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    break;
                case Button button:
                    var icon = FileName(button);
                    text = "[" + button.Text + (string.IsNullOrEmpty(icon) ? "" : " <" + icon + ">") + "]";
                    break;
                case ImageButton imageButton:
                    text = "[" + Picture(imageButton.Source) + "]";
                    break;
                case Image image:
                    text = Picture(image.Source);
                    break;
                case Picker picker:
                    text = string.Join(" | ", picker.Items) +
                           (picker.SelectedIndex >= 0 ? ", selected: " + picker.Items[picker.SelectedIndex] : "");
                    break;
                case ContentView contentView:
                    text = Describe(contentView.Content, names);
                    break;
                case Layout<View> layout:
                    text = string.Join(" ", layout.Children.Select(child => Describe(child, names).Trim()).Where(t => t.Length > 0));
                    break;
                default:
                    // The banner ad view has nothing to show but its unit id.
                    var adUnitId = element?.GetType().GetProperty("AdUnitId")?.GetValue(element);
                    text = adUnitId != null ? "(ad " + adUnitId + ")" : "";
                    break;
            }
            return element != null && names.TryGetValue(element, out var name) ? name + ": " + text : text ?? "";
        }

        private static string Picture(ImageSource source) =>
            source == null ? "<empty>" : source is FileImageSource file ? "<" + file.File + ">" : "<picture>";

        private static string FileName(View view)
        {
            var source = view is Image image ? image.Source : view is ImageButton imageButton ? imageButton.Source
                       : view is Button button ? button.ImageSource : null;
            return (source as FileImageSource)?.File;
        }

        // Label and button texts of a view tree, to find a list item by its text.
        private static List<string> Texts(View view) =>
            Views(view).Select(v => v is Label label ? label.Text : v is Button button ? button.Text : null)
                       .Where(t => t != null).ToList();

        private static List<object> Items(Element list)
        {
            var source = list is ListView listView ? listView.ItemsSource : (list as ItemsView)?.ItemsSource;
            return source?.Cast<object>().ToList() ?? new List<object>();
        }

        // The item's view as the list shows it: its template's content bound to the item.
        private static View ItemView(Element list, object item)
        {
            var template = list is ListView listView ? listView.ItemTemplate : ((ItemsView)list).ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, list);
            var content = template?.CreateContent();
            if (content is ViewCell cell)
            {
                cell.BindingContext = item;
                cell.Parent = list;
                return cell.View;
            }
            var view = content as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.Parent = list;
            return view;
        }
    }
}
