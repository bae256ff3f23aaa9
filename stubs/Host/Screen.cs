/*
 * Draws the current page, its popups, alerts, dialogs, loading text and opened browser links as
 * indented text lines, and carries out typed commands against the items found there. Run looks up
 * the command word and invokes it on the phone's loop, except wait and restart, which run outside
 * it. Render then settles pending work and fires Appearing for list cells seen for the first time.
 * Items are matched by text, name or AutomationId, with buttons and links first and the lowest on
 * screen first; call controls and chat-bubble actions are built as items whose Tap repeats the
 * Android renderers' clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obrefen.Support.ConnectApp.Host
{
    /// <summary>
    /// The phone's screen as text, and the user's hands as typed commands.
    /// </summary>
    public class Screen
    {
        /// <summary>
        /// One thing on screen that a command can reach.
        /// </summary>
        public class Item
        {
            public Element Element;
            public string Kind;
            public string Text;
            public string Name;
            public int Indent;
            public ListView List;
            public int Row = -1;
            public Action Tap;
        }

        readonly Phone phone;
        readonly Dictionary<string, Func<string, string>> commands;
        readonly HashSet<Cell> appeared = new HashSet<Cell>();
        readonly HashSet<Cell> shown = new HashSet<Cell>();
        Page onScreen;
        int dialogsShown;
        int browserShown;

        public Screen(Phone phone)
        {
            this.phone = phone;
            // The "photo" entry sets the image the next pick returns instead of opening a picker,
            // and "offline"/"online" set the network state directly; on a real phone the user
            // picks the photo, and the device reports the network.
            commands = new Dictionary<string, Func<string, string>>
            {
                ["tap"] = Tap,
                ["type"] = Type,
                ["write"] = arg => { var said = Type(arg); typed = null; return said; },
                ["pick"] = Pick,
                ["check"] = Check,
                ["swipe"] = Swipe,
                ["agent"] = Agent,
                ["photo"] = path => { Xamarin.Essentials.MediaPicker.NextPhoto = path; return null; },
                ["back"] = arg => Back(),
                ["offline"] = arg => Network(false),
                ["online"] = arg => Network(true),
                ["restart"] = arg => { phone.Restart(); return null; },
                ["wait"] = arg => { Thread.Sleep(int.Parse(arg)); return null; },
                ["show"] = arg => null
            };
        }

        /// <summary>
        /// More commands, as "word" → action on the rest of the line; run on the main thread.
        /// </summary>
        public Dictionary<string, Func<string, string>> Commands => commands;

        /// <summary>
        /// Runs one command line, lets the app's work settle, and returns what the command said.
        /// </summary>
        public string Run(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var word = parts[0];
            var arg = parts.Length > 1 ? parts[1] : string.Empty;
            if (!commands.TryGetValue(word, out var command))
            {
                return "unknown command: " + word;
            }
            string said;
            if (word == "wait" || word == "restart")
            {
                said = command(arg);
            }
            else
            {
                // The command runs inside the loop's Invoke, so it touches the views on the main
                // thread and its result comes back to this thread; wait sleeps outside the loop so
                // the app's queued work can run meanwhile.
                said = phone.Loop.Invoke(() => command(arg));
            }
            Render();
            if (typed != null)
            {
                // The user has typed and seen what the app made of it; now the keyboard's Enter.
                phone.Loop.Invoke(Complete);
                Render();
            }
            return said;
        }

        /// <summary>
        /// Lets the app's work settle and draws the screen, as a renderer does; cells drawn for the
        /// first time get their Appearing, and the work they start settles too. Only the cells on
        /// screen are kept, so a page that is gone no longer holds its list.
        /// </summary>
        void Render()
        {
            phone.Loop.Settle();
            var drawn = appeared.Count;
            var added = false;
            phone.Loop.Invoke(() =>
            {
                shown.Clear();
                var page = Phone.CurrentPage();
                var newPage = page != onScreen;
                onScreen = page;
                if (newPage && page is Views.AudioCallPage && DependencyService.Resolve<Interface.ITwilioAudioCall>() is HostAudioCall audio)
                {
                    // As each AudioCallPageRenderer does when it is created.
                    audio.IsSessionCLosedAudio = false;
                }
                PageItems(page);
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                {
                    Items(popup);
                }
                added = appeared.Count != drawn;
                appeared.IntersectWith(shown);
                if (newPage)
                {
                    // A page that is gone is released, as a phone releases a popped page's views.
                    GC.Collect();
                }
            });
            if (added)
            {
                phone.Loop.Settle();
            }
        }

        public string Show() => phone.Loop.Invoke(() => string.Join(Environment.NewLine, Lines()));

        List<string> Lines()
        {
            var lines = new List<string>();
            var page = Phone.CurrentPage();
            lines.Add("== " + (page?.GetType().Name ?? "(no page)") + " ==");
            foreach (var item in PageItems(page))
            {
                lines.Add(Format(item));
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                lines.Add("-- popup " + popup.GetType().Name + " --");
                lines.AddRange(Items(popup).Select(Format));
            }
            foreach (var alert in phone.Alerts)
            {
                lines.Add($"-- alert: {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
            }
            lock (UserDialogs.Alerts)
            {
                foreach (var alert in UserDialogs.Alerts.Skip(dialogsShown))
                {
                    lines.Add($"-- dialog: {alert.Title}: {alert.Message} [{alert.OkText}]");
                }
                dialogsShown = UserDialogs.Alerts.Count;
            }
            if (UserDialogs.Loading != null)
            {
                lines.Add("-- loading: " + UserDialogs.Loading);
            }
            lock (Xamarin.Essentials.Browser.Opened)
            {
                foreach (var uri in Xamarin.Essentials.Browser.Opened.Skip(browserShown))
                {
                    lines.Add("-- browser opened: " + uri);
                }
                browserShown = Xamarin.Essentials.Browser.Opened.Count;
            }
            return lines;
        }

        static string Format(Item item)
        {
            var name = string.IsNullOrEmpty(item.Name) ? string.Empty : " " + item.Name;
            var disabled = item.Element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : string.Empty;
            return new string(' ', item.Indent * 2) + item.Kind + name + ": " + item.Text + disabled;
        }

        /// <summary>
        /// The page's title view and toolbar, then its content.
        /// </summary>
        List<Item> PageItems(Page page)
        {
            var items = new List<Item>();
            if (page == null)
            {
                return items;
            }
            var names = new Dictionary<object, string>();
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                Walk(titleView, items, 0, names);
            }
            else if (!string.IsNullOrEmpty(page.Title))
            {
                items.Add(new Item { Element = page, Kind = "Title", Text = page.Title });
            }
            foreach (var toolbarItem in page.ToolbarItems)
            {
                items.Add(new Item { Element = toolbarItem, Kind = "ToolbarItem", Text = toolbarItem.Text ?? (toolbarItem.IconImageSource as FileImageSource)?.File });
            }
            Walk(page, items, 0, names);
            AddCallControls(page, items);
            return items;
        }

        /// <summary>
        /// What Android's call screens show: the call and its buttons, doing what their clicks do.
        /// </summary>
        static void AddCallControls(Page page, List<Item> items)
        {
            var chat = Autofac.ResolutionExtensions.Resolve<ViewModels.ChatPageViewModel>(App.Container);
            if (page is Views.VideoChatPage && DependencyService.Resolve<Interface.ITwilioVideoChat>() is HostVideoChat video)
            {
                items.Add(new Item { Element = page, Kind = "Label", Text = $"Call in room {video.RoomName}: microphone {(video.MuteAudio ? "off" : "on")}, camera {(video.MuteVideo ? "off" : "on")}" });
                items.Add(new Item { Element = page, Kind = "Button", Text = "Mute", Tap = () => video.MuteAudio = !video.MuteAudio });
                items.Add(new Item { Element = page, Kind = "Button", Text = "Camera", Tap = () => video.MuteVideo = !video.MuteVideo });
                items.Add(new Item { Element = page, Kind = "Button", Text = "Chat", Tap = () => chat.NavigateToChatFromVideoPage() });
                items.Add(new Item { Element = page, Kind = "Button", Text = "End call", Tap = video.HangUp });
            }
            if (page is Views.AudioCallPage && DependencyService.Resolve<Interface.ITwilioAudioCall>() is HostAudioCall audio)
            {
                items.Add(new Item { Element = page, Kind = "Label", Text = $"Call with {audio.AgentName} in conference {audio.ConferenceId}: microphone {(audio.MuteAudio ? "off" : "on")}, recorded {chat.IsRecordAudio}" });
                items.Add(new Item { Element = page, Kind = "Button", Text = "Mute", Tap = () => audio.MuteAudio = !audio.MuteAudio });
                items.Add(new Item { Element = page, Kind = "Button", Text = "Chat", Tap = () => { audio.IsSessionCLosedAudio = true; chat.NavigateToChatFromAudioPage(); } });
                items.Add(new Item { Element = page, Kind = "Button", Text = "End call", Tap = audio.CallEnded });
            }
        }

        List<Item> Items(Page page)
        {
            var items = new List<Item>();
            Walk(page, items, 0, new Dictionary<object, string>());
            return items;
        }

        /// <summary>
        /// The visible elements under the element, in order.
        /// </summary>
        void Walk(Element element, List<Item> items, int indent, Dictionary<object, string> names)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            AddNames(element, names);
            names.TryGetValue(element, out var name);
            Item Add(string kind, string text)
            {
                var item = new Item { Element = element, Kind = kind, Text = text, Name = name, Indent = indent };
                items.Add(item);
                return item;
            }
            switch (element)
            {
                case Label label:
                    Add("Label", label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                    foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.Count > 0) ?? Enumerable.Empty<Span>())
                    {
                        items.Add(new Item { Element = span, Kind = "Span", Text = span.Text, Indent = indent + 1 });
                    }
                    return;
                case Button button:
                    Add("Button", button.Text);
                    return;
                case Renderer.CustomImageButton imageButton:
                    Add("ImageButton", imageButton.Text);
                    return;
                case ImageButton imageButton:
                    Add("ImageButton", Source(imageButton.Source));
                    return;
                case Entry entry:
                    Add("Entry", $"{entry.Text} [{entry.Placeholder}]");
                    return;
                case Editor editor:
                    Add("Editor", $"{editor.Text} [{editor.Placeholder}]");
                    return;
                case SearchBar searchBar:
                    Add("SearchBar", $"{searchBar.Text} [{searchBar.Placeholder}]");
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : string.Empty;
                    Add("Picker", $"{selected} [{picker.Title}] ({string.Join(" | ", picker.Items)})");
                    return;
                case CheckBox checkBox:
                    Add("CheckBox", checkBox.IsChecked ? "[x]" : "[ ]");
                    return;
                case Switch toggle:
                    Add("Switch", toggle.IsToggled ? "on" : "off");
                    return;
                case Image image:
                    Add("Image", Source(image.Source));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add("ActivityIndicator", "running");
                    }
                    return;
                case WebView webView:
                    Add("WebView", (webView.Source as UrlWebViewSource)?.Url);
                    return;
                case ListView list:
                    var cells = list.TemplatedItems;
                    var rowItems = list.ItemsSource?.Cast<object>().ToList();
                    // A list turned upside down shows its first row at the bottom.
                    var rows = Enumerable.Range(0, cells.Count);
                    foreach (var row in list.Rotation == 180 ? rows.Reverse() : rows)
                    {
                        var cell = cells[row];
                        shown.Add(cell);
                        if (appeared.Add(cell))
                        {
                            list.SendCellAppearing(cell);
                            cell.SendAppearing();
                        }
                        var chatMessage = rowItems?.ElementAtOrDefault(row) as Models.ChatMessage;
                        var sender = string.IsNullOrEmpty(chatMessage?.ChatBubbleColor) ? chatMessage?.User : $"{chatMessage.User} [{chatMessage.ChatBubbleColor}]";
                        items.Add(new Item { Element = cell, Kind = "Row", Text = (cell as TextCell)?.Text ?? sender ?? row.ToString(), Indent = indent, List = list, Row = row });
                        if (AddArticles(cell, items, indent + 1))
                        {
                            continue;
                        }
                        if (cell is ViewCell viewCell && viewCell.View != null)
                        {
                            AddNames(viewCell, names);
                            Walk(viewCell.View, items, indent + 1, names);
                        }
                        AddBubbleActions(cell, items, indent + 1);
                    }
                    foreach (var item in items.Where(i => i.Indent > indent && i.List == null && IsIn(i.Element, list)))
                    {
                        item.List = list;
                        item.Row = cells.IndexOf(new[] { item.Element }.Concat(Ancestors(item.Element)).OfType<Cell>().First());
                    }
                    return;
                case CarouselView carousel:
                    var position = carousel.Position;
                    var current = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(position);
                    Add("Carousel", $"{position + 1} of {carousel.ItemsSource?.Cast<object>().Count() ?? 0}");
                    if (current != null && carousel.ItemTemplate != null)
                    {
                        var view = (View)carousel.ItemTemplate.CreateContent();
                        view.BindingContext = current;
                        view.Parent = carousel;
                        Walk(view, items, indent + 1, names);
                    }
                    return;
            }
            if (name != null && element is View area && area.GestureRecognizers.Count > 0)
            {
                Add("Area", string.Empty);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, items, indent, names);
            }
        }

        /// <summary>
        /// What Android's incoming-bubble renderer adds to an agent's bubble: its links and, until
        /// one of them is tapped, its buttons, doing what the renderer's clicks do.
        /// </summary>
        static void AddBubbleActions(Cell cell, List<Item> items, int indent)
        {
            if (cell is Views.Cells.OutgoingTextImageCell && cell.BindingContext is Models.ChatMessage sent)
            {
                // Android's image-bubble renderer opens the sent image when its text is tapped.
                items.Add(new Item { Element = cell, Kind = "Link", Text = sent.Text, Indent = indent, Tap = () => sent.ChatPageViewModel.OpenImage(sent.SharedURLPath) });
            }
            if (!(cell is Views.Cells.IncomingViewCell) || !(cell.BindingContext is Models.ChatMessage message) || message.AgentResponse == null)
            {
                return;
            }
            var links = (message.Text ?? string.Empty).Split("\t\n ".ToCharArray())
                .Where(w => w.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || w.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || w.StartsWith("www.", StringComparison.OrdinalIgnoreCase));
            foreach (var link in links)
            {
                var address = link.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "https://" + link : link;
                items.Add(new Item { Element = cell, Kind = "Link", Text = link, Indent = indent, Tap = () => message.Execute?.Invoke(address) });
            }
            if (message.AgentResponse is Message.Response.TextButtonMessageResponse card && !card.Buttons.Any(b => b.IsClicked))
            {
                foreach (var button in card.Buttons)
                {
                    var label = button.Action.ActionLabel;
                    var link = label.Contains("|") ? label.Replace("{", "").Replace("}", "").Split('|') : null;
                    items.Add(new Item
                    {
                        Element = cell,
                        Kind = "Button",
                        Text = link == null ? label : link[0],
                        Indent = indent,
                        Tap = () =>
                        {
                            if (link != null)
                            {
                                message.Execute?.Invoke(button.Action.ActionToResponse.Replace("{", "").Replace("}", "").Split('|').Last());
                                return;
                            }
                            message.ChatPageViewModel.SendMessage(button.Action.ActionToResponse);
                            card.Buttons.ForEach(b => b.IsClicked = true);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// What Android's article renderer draws for an article list: its title and each article's
        /// short title (purple once visited), a tap opening the article and reporting the click
        /// and the view.
        /// </summary>
        static bool AddArticles(Cell cell, List<Item> items, int indent)
        {
            if (!(cell is Views.Cells.HyperLinkArticalsViewCell) || !(cell.BindingContext is Models.ChatMessage message)
                || !(message.AgentResponse is Message.Response.HyperLinkArticalMessageResponse list))
            {
                return false;
            }
            items.Add(new Item { Element = cell, Kind = "Label", Text = string.Format(Resources.TranslationHelper.Translate("TopArticlesTitle", System.Globalization.CultureInfo.CurrentCulture), list.articalListActions.Count), Indent = indent });
            foreach (var article in list.articalListActions)
            {
                items.Add(new Item
                {
                    Element = cell,
                    Kind = "Link",
                    Text = article.documentShortTitle + (article.IsClicked ? " (visited)" : string.Empty),
                    Indent = indent,
                    Tap = () =>
                    {
                        article.IsClicked = true;
                        message.Execute?.Invoke(article.documentUrl);
                        message.ChatPageViewModel.RegisterCoveoArticleClick(article);
                        message.ChatPageViewModel.RegisterCoveoArticleView(article);
                    }
                });
            }
            return true;
        }

        static bool IsIn(Element element, Element ancestor) => Ancestors(element).Contains(ancestor);

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                yield return parent;
            }
        }

        /// <summary>
        /// The names of the element's views, by view: the x:Names of its XAML name scope, and for a
        /// page, cell or view of the app the fields that hold its views, as a view built in code
        /// names them.
        /// </summary>
        static void AddNames(Element element, Dictionary<object, string> names)
        {
            if (NameScope.GetNameScope(element) is NameScope scope
                && typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(scope) is Dictionary<string, object> scopeNames)
            {
                foreach (var pair in scopeNames)
                {
                    names[pair.Value] = pair.Key;
                }
            }
            if (element.GetType().Assembly == typeof(App).Assembly)
            {
                foreach (var field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(element) is Element view && !names.ContainsKey(view))
                    {
                        names[view] = field.Name;
                    }
                }
            }
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return string.Empty;
                default: return source.GetType().Name;
            }
        }

        /// <summary>
        /// What the user can touch: an open alert's buttons, else the top popup, else the page.
        /// </summary>
        List<Item> Touchable()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            return popup != null ? Items(popup) : PageItems(Phone.CurrentPage());
        }

        static Item Find(IEnumerable<Item> items, string text, Func<Item, bool> kind = null)
        {
            // Buttons and links before other matches, and of those the lowest on screen (the newest
            // in a chat) first.
            var candidates = items.Where(i => kind == null || kind(i)).Reverse().OrderBy(i => i.Kind.Contains("Button") || i.Kind == "Link" ? 0 : 1).ToList();
            return candidates.FirstOrDefault(i => i.Text == text || i.Name == text || i.Element.AutomationId == text)
                ?? candidates.FirstOrDefault(i => i.Text != null && i.Text.Contains(text));
        }

        string Tap(string text)
        {
            var alert = phone.Alerts.LastOrDefault();
            if (alert != null)
            {
                if (text != alert.Accept && text != alert.Cancel)
                {
                    return $"the alert takes [{alert.Accept}] or [{alert.Cancel}]";
                }
                phone.Alerts.Remove(alert);
                alert.SetResult(text == alert.Accept);
                return null;
            }
            var item = Find(Touchable(), text);
            if (item == null)
            {
                return "nothing to tap: " + text;
            }
            if (new[] { item.Element }.Concat(Ancestors(item.Element)).OfType<VisualElement>().Any(v => !v.IsEnabled))
            {
                return "disabled: " + text;
            }
            if (item.Tap != null)
            {
                item.Tap();
                return null;
            }
            switch (item.Element)
            {
                case Button button:
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return null;
                case ToolbarItem toolbarItem:
                    ((IMenuItemController)toolbarItem).Activate();
                    return null;
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    return null;
                case Span span:
                    foreach (var gesture in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        gesture.SendTapped((View)span.Parent.Parent);
                    }
                    return null;
            }
            var tappable = new[] { item.Element }.Concat(Ancestors(item.Element)).TakeWhile(e => !(e is Cell) && !(e is Page))
                .OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            if (tappable != null)
            {
                foreach (var gesture in tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    gesture.SendTapped(tappable);
                }
                return null;
            }
            if (item.List != null)
            {
                item.List.NotifyRowTapped(item.Row, item.List.TemplatedItems[item.Row]);
                return null;
            }
            return "nothing happens on " + text;
        }

        /// <summary>
        /// NAME is the input's x:Name or its placeholder, which may hold spaces: the longest that
        /// begins the argument wins, and the rest is the text.
        /// </summary>
        string Type(string arg)
        {
            var match = Touchable().Where(i => i.Element is InputView).Reverse()
                .SelectMany(i => new[] { i.Name, ((InputView)i.Element).Placeholder }
                    .Where(key => !string.IsNullOrEmpty(key) && (arg == key || arg.StartsWith(key + " ")))
                    .Select(key => (Input: (InputView)i.Element, Key: key)))
                .OrderByDescending(m => m.Key.Length)
                .FirstOrDefault();
            var input = match.Input;
            if (input == null)
            {
                return "no entry named " + arg.Split(' ')[0];
            }
            var value = arg.Length > match.Key.Length ? arg.Substring(match.Key.Length + 1) : string.Empty;
            if (!input.IsEnabled || input.IsReadOnly)
            {
                return "read-only: " + match.Key;
            }
            // Focus is set as a renderer would set it, and the whole text is assigned in one step
            // rather than key by key, so a TextChanged handler sees the final value at once.
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            input.Text = value;
            typed = input;
            return null;
        }

        InputView typed;

        /// <summary>
        /// Completes the typed input, as the keyboard's Enter does, and leaves it.
        /// </summary>
        void Complete()
        {
            switch (typed)
            {
                case Entry entry:
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.SendCompleted();
                    break;
                case SearchBar searchBar:
                    searchBar.OnSearchButtonPressed();
                    break;
            }
            // Clearing focus after the completion event matches the keyboard being dismissed once
            // Enter is pressed; Run then renders again so whatever Completed started can settle.
            typed.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            typed = null;
        }

        string Pick(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, 2);
            var picker = Touchable().Where(i => i.Element is Picker).FirstOrDefault(i => i.Name == parts[0] || ((Picker)i.Element).Title == parts[0])?.Element as Picker;
            if (picker == null)
            {
                return "no picker named " + parts[0];
            }
            var choice = parts.Length > 1 ? parts[1] : string.Empty;
            var index = picker.Items.IndexOf(choice);
            if (index < 0)
            {
                return $"{parts[0]} has no item {choice}";
            }
            picker.SelectedIndex = index;
            return null;
        }

        string Check(string name)
        {
            var element = Touchable().FirstOrDefault(i => i.Name == name && (i.Element is CheckBox || i.Element is Switch))?.Element;
            switch (element)
            {
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                default:
                    return "no check box named " + name;
            }
        }

        string agentName = "VirtualAgent";

        /// <summary>
        /// The other side of the app's chat channel: "join NAME" and "leave NAME" change its
        /// members, "last" shows the last message on it, any other text is posted as a message by
        /// the member who joined last (or the virtual agent).
        /// </summary>
        string Agent(string arg)
        {
            var channel = Com.Twilio.Chat.ChatService.LastChannelSid;
            if (channel == null)
            {
                return "no chat channel is open";
            }
            var parts = arg.Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "join":
                    agentName = rest;
                    return Com.Twilio.Chat.ChatService.Join(channel, rest) ? null : rest + " is already on the channel";
                case "leave":
                    return Com.Twilio.Chat.ChatService.Leave(channel, rest) ? null : rest + " is not on the channel";
                case "last":
                    var last = Com.Twilio.Chat.ChatService.MessagesOf(channel).LastOrDefault();
                    return last == null ? "no message yet" : last.Author + ": " + last.MessageBody;
                default:
                    Com.Twilio.Chat.ChatService.Post(channel, agentName, arg);
                    EndCallOnTheAgentsSide(arg);
                    return null;
            }
        }

        /// <summary>
        /// An agent ends a call from their console, which leaves the media room and tells the chat
        /// with an "ended" text: the phone's call devices see the room end.
        /// </summary>
        static void EndCallOnTheAgentsSide(string message)
        {
            string label = null;
            try
            {
                label = (string)Newtonsoft.Json.Linq.JObject.Parse(message).SelectToken("payload.actions[0][0].actionLabel");
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
            }
            // Queued behind the text's delivery, so the app reads the text first, as on a phone.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (label == "Video ended" || label == "Audio/Video ended")
                {
                    (DependencyService.Resolve<Interface.ITwilioVideoChat>() as HostVideoChat)?.RoomEnded();
                }
                var audio = DependencyService.Resolve<Interface.ITwilioAudioCall>() as HostAudioCall;
                if ((label == "Audio ended" || label == "Audio/Video ended") && audio != null && audio.IsAudioCallInprogress)
                {
                    audio.CallEnded();
                }
            });
        }

        /// <summary>
        /// A swipe on the carousel on screen: left shows the next item, right the previous one.
        /// </summary>
        string Swipe(string direction)
        {
            var carousel = Touchable().Select(i => i.Element).OfType<CarouselView>().FirstOrDefault();
            if (carousel == null)
            {
                return "nothing to swipe";
            }
            var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
            var position = carousel.Position + (direction == "right" ? -1 : 1);
            if (position >= 0 && position < count)
            {
                carousel.Position = position;
            }
            return null;
        }

        /// <summary>
        /// Android's back button: the top popup first, then the page, which pops itself unless it
        /// handles back; with nothing to pop the app goes to the background.
        /// </summary>
        string Back()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
                return null;
            }
            var root = Application.Current.MainPage;
            root = root.Navigation.ModalStack.LastOrDefault() ?? root;
            return root.SendBackButtonPressed() ? null : "the app goes to the background";
        }

        static string Network(bool connected)
        {
            // Plugin.Connectivity's IsConnected and Xamarin.Essentials' NetworkAccess can only be
            // read in those libraries, where they report the device's network; here they are
            // assigned to simulate going offline or online.
            CrossConnectivity.Current.IsConnected = connected;
            Xamarin.Essentials.Connectivity.NetworkAccess = connected ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;
            return null;
        }
    }
}
