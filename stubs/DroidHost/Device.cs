// The device process of the device host: it starts the app on the Android stand-in, reads one
// command a line, acts as the user or the phone would, pumps the UI queue, and prints the screen
// and what left the app (toasts, notifications, intents).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace DroidHost
{
    public class Device
    {
        private readonly string dataFolder;
        private readonly TextWriter output;
        private Activity lastForeground;

        public Device(string dataFolder, TextWriter output)
        {
            this.dataFolder = dataFolder;
            this.output = output;
        }

        private string DeviceStateFile
        {
            get { return Path.Combine(dataFolder, "device.txt"); }
        }

        /// <summary>
        /// Runs the device: the app's start, then the commands from the input until quit or its
        /// end. Each start and command ends with the <see cref="HostSession.Ready"/> line.
        /// </summary>
        public void Run(TextReader input)
        {
            Directory.CreateDirectory(dataFolder);
            RestoreDeviceState();
            ActivityThread.Launch(typeof(Briveren.Client.Droid.PrinerenApplication).Assembly, dataFolder);
            Pump();
            PrintScreen();
            output.WriteLine(HostSession.Ready);
            output.Flush();

            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    output.WriteLine(HostSession.Ready);
                    output.Flush();
                    continue;
                }
                output.WriteLine("> " + line);
                if (line == "quit")
                {
                    output.WriteLine(HostSession.Ready);
                    output.Flush();
                    return;
                }
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    output.WriteLine("error: " + e.Message);
                }
                output.WriteLine(HostSession.Ready);
                output.Flush();
            }
        }

        private static void Pump()
        {
            Looper.MainLooper.RunUntilIdle(TimeSpan.FromMilliseconds(400), TimeSpan.FromSeconds(20));
        }

        private void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var command = words[0];
            switch (command)
            {
                case "screen":
                    PrintScreen();
                    return;
                case "click":
                case "check":
                    if (words.Length > 3)
                    {
                        var child = RowView(words[1], int.Parse(words[2]), words[3]);
                        RunApp(() => child.PerformClick());
                        break;
                    }
                    Click(words[1], words.Length > 2 ? (int?)int.Parse(words[2]) : null);
                    break;
                case "type":
                    var text = line.Substring(line.IndexOf(words[1], command.Length, StringComparison.Ordinal) + words[1].Length).TrimStart();
                    var textView = (TextView)FindView(words[1]);
                    RunApp(() => textView.Text = text);
                    break;
                case "select":
                    var spinner = (AdapterView)(words.Length > 4 ? RowView(words[1], int.Parse(words[2]), words[3]) : FindView(words[1]));
                    int selection = int.Parse(words[words.Length > 4 ? 4 : 2]);
                    RunApp(() => spinner.SetSelection(selection));
                    break;
                case "menu":
                    Menu(words[1]);
                    break;
                case "tab":
                    RunApp(() => Foreground.ActionBar.SelectTab(Foreground.ActionBar.Tabs[int.Parse(words[1])]));
                    break;
                case "dialog":
                    DialogCommand(words);
                    break;
                case "pref":
                    Preference(words[1], line.Substring(line.IndexOf(words[1], command.Length, StringComparison.Ordinal) + words[1].Length).TrimStart());
                    break;
                case "back":
                    ActivityThread.Back();
                    break;
                case "bluetooth":
                    RunApp(() => BluetoothAdapter.AddBondedDevice(words[2], string.Join(" ", words.Skip(3))));
                    SaveDeviceState();
                    break;
                case "intent":
                    var launch = new Intent(words[1]);
                    if (words.Length > 2)
                    {
                        // the launcher's choice among the activities that filter the action
                        launch.Component = typeof(Briveren.Client.Droid.PrinerenApplication).Assembly.GetTypes().FirstOrDefault(t => t.Name == words[2]);
                        if (launch.Component == null)
                        {
                            throw new InvalidOperationException("no activity " + words[2]);
                        }
                    }
                    ActivityThread.StartActivity(ActivityThread.Application, launch, 0);
                    break;
                case "result":
                    var shortcut = ActivityThread.LastOutsideResult == null ? null : ActivityThread.LastOutsideResult.GetParcelableExtra(Intent.ExtraShortcutIntent) as Intent;
                    if (shortcut == null)
                    {
                        throw new InvalidOperationException("no result to start");
                    }
                    ActivityThread.StartActivity(ActivityThread.Application, shortcut, -1);
                    break;
                case "gps":
                    Gps(words);
                    break;
                case "broadcast":
                    Broadcast(words);
                    break;
                case "view":
                    ActivityThread.StartActivity(ActivityThread.Application, new Intent(Intent.ActionView, Android.Net.Uri.Parse(words[1])), -1);
                    break;
                case "link":
                    Link(words[1], line.Substring(line.IndexOf(words[1], command.Length, StringComparison.Ordinal) + words[1].Length).TrimStart());
                    break;
                case "crash":
                    var message = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "crash command";
                    new Handler(Looper.MainLooper).Post(() => { throw new InvalidOperationException(message); });
                    break;
                case "wait":
                    Looper.MainLooper.RunFor(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                default:
                    output.WriteLine("error: unknown command " + command);
                    return;
            }
            Pump();
            PrintEvents();
        }

        private static Activity Foreground
        {
            get
            {
                var activity = ActivityThread.Foreground;
                if (activity == null)
                {
                    throw new InvalidOperationException("no activity on screen");
                }
                return activity;
            }
        }

        private static void RunApp(Action action)
        {
            ActivityThread.Run(action);
        }

        #region Acting on views

        /// <summary>
        /// The view with the Resource.Id name: in the shown dialog first, then on the screen.
        /// </summary>
        private static View FindView(string idName)
        {
            var slash = idName.LastIndexOf('/');
            if (slash > 0)
            {
                // "outer/inner": the inner view inside the outer one (for ids controls repeat)
                var outer = FindView(idName.Substring(0, slash));
                var inner = outer.FindViewById(Resources.System.GetIdentifier(idName.Substring(slash + 1), "id", null));
                if (inner == null || !inner.IsShown)
                {
                    throw new InvalidOperationException("no view #" + idName + " on screen");
                }
                return inner;
            }
            int id = Resources.System.GetIdentifier(idName, "id", null);
            if (id == 0)
            {
                throw new InvalidOperationException("no id " + idName);
            }
            View view = null;
            var dialog = ActivityThread.TopDialog;
            if (dialog != null && dialog.ContentView != null)
            {
                view = dialog.ContentView.FindViewById(id);
            }
            view = view ?? Foreground.FindViewById(id);
            if (view == null || !view.IsShown)
            {
                throw new InvalidOperationException("no view #" + idName + " on screen");
            }
            return view;
        }

        /// <summary>
        /// A view inside item N of a list (the item's view as the adapter makes it).
        /// </summary>
        private static View RowView(string listIdName, int position, string idName)
        {
            var list = FindView(listIdName) as AdapterView;
            if (list == null)
            {
                throw new InvalidOperationException("#" + listIdName + " is no list");
            }
            var item = list is ListView ? ListItemViews((ListView)list)[position] : list.ItemView(position);
            var view = item.FindViewById(Resources.System.GetIdentifier(idName, "id", null));
            if (view == null)
            {
                throw new InvalidOperationException("no view #" + idName + " in item " + position);
            }
            return view;
        }

        private static void Click(string idName, int? position)
        {
            var settings = ActivityThread.Foreground as PreferenceActivity;
            if (settings != null && Resources.System.GetIdentifier(idName, "id", null) == 0)
            {
                bool clicked = false;
                RunApp(() => clicked = settings.UserClickPreference(idName));
                if (!clicked)
                {
                    throw new InvalidOperationException("preference " + idName + " not clicked");
                }
                return;
            }
            var view = FindView(idName);
            var autoComplete = view as AutoCompleteTextView;
            if (position.HasValue && autoComplete != null)
            {
                RunApp(() => autoComplete.PickDropDownItem(position.Value));
                return;
            }
            var layout = view as ViewGroup;
            if (position.HasValue && layout != null && !(view is AdapterView))
            {
                // item N of a layout the app fills with rows
                var row = layout.GetChildAt(position.Value);
                RunApp(() => row.PerformClick());
                return;
            }
            var list = view as ListView;
            var adapterView = view as AdapterView;
            if (position.HasValue && adapterView != null)
            {
                int index = position.Value;
                var item = list == null ? adapterView.ItemView(index) : ListItemViews(list)[index];
                long itemId = list == null ? adapterView.RawAdapter.GetItemId(index)
                    : (index >= list.HeaderViewsCount && index < list.HeaderViewsCount + list.Count ? list.RawAdapter.GetItemId(index - list.HeaderViewsCount) : -1);
                RunApp(() =>
                {
                    if (!adapterView.PerformItemClick(item, index, itemId))
                    {
                        item.PerformClick();
                    }
                });
                return;
            }
            RunApp(() => view.PerformClick());
        }

        /// <summary>
        /// The user taps the link of a web view's page whose text (or address) is the given one.
        /// </summary>
        private static void Link(string idName, string text)
        {
            var webView = FindView(idName) as Android.Webkit.WebView;
            if (webView == null)
            {
                throw new InvalidOperationException("#" + idName + " is no web view");
            }
            var link = System.Text.RegularExpressions.Regex.Matches(webView.PageText ?? string.Empty, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                .Cast<System.Text.RegularExpressions.Match>()
                .FirstOrDefault(m => WebUtility.HtmlDecode(m.Groups[2].Value.Trim()) == text || WebUtility.HtmlDecode(m.Groups[1].Value) == text);
            if (link == null)
            {
                throw new InvalidOperationException("no link \"" + text + "\" on the page");
            }
            RunApp(() => webView.UserClickLink(WebUtility.HtmlDecode(link.Groups[1].Value)));
        }

        /// <summary>
        /// The check boxes (and other checkable views) of a view tree, in layout order.
        /// </summary>
        private static IEnumerable<View> Checkables(View view)
        {
            if (view is ICheckable && view.IsShown)
            {
                yield return view;
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Checkables(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        private static void Menu(string idName)
        {
            int id = Resources.System.GetIdentifier(idName, "id", null);
            var activity = Foreground;
            var item = activity.OptionsMenu.FindItem(id);
            if (item == null || !item.IsVisible)
            {
                throw new InvalidOperationException("no menu item #" + idName);
            }
            RunApp(() => activity.PerformOptionsItemSelected(item));
        }

        private static void Preference(string key, string value)
        {
            var settings = ActivityThread.Foreground as PreferenceActivity;
            if (settings == null)
            {
                throw new InvalidOperationException("no settings screen");
            }
            bool changed = false;
            RunApp(() => changed = settings.UserChangePreference(key, value));
            if (!changed)
            {
                throw new InvalidOperationException("preference " + key + " not changed");
            }
        }

        private void DialogCommand(string[] words)
        {
            var dialog = ActivityThread.TopDialog;
            if (dialog == null)
            {
                throw new InvalidOperationException("no dialog shown");
            }
            switch (words[1])
            {
                case "positive":
                    RunApp(() => dialog.ClickButton(DialogButtonType.Positive));
                    break;
                case "negative":
                    RunApp(() => dialog.ClickButton(DialogButtonType.Negative));
                    break;
                case "neutral":
                    RunApp(() => dialog.ClickButton(DialogButtonType.Neutral));
                    break;
                case "date":
                    var date = DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    RunApp(() => ((DatePickerDialog)dialog).UserSetDate(date.Year, date.Month, date.Day));
                    break;
                case "time":
                    var time = TimeSpan.ParseExact(words[2], @"hh\:mm", CultureInfo.InvariantCulture);
                    RunApp(() => ((TimePickerDialog)dialog).UserSetTime(time.Hours, time.Minutes));
                    break;
                default:
                    int index = int.Parse(words[1]);
                    if (dialog.Items.Count == 0 && dialog.ContentView != null)
                    {
                        var checkable = Checkables(dialog.ContentView).ElementAt(index);
                        RunApp(() => checkable.PerformClick());
                        break;
                    }
                    RunApp(() => dialog.ClickItem(index));
                    break;
            }
        }

        #endregion

        #region The phone

        private void Gps(string[] words)
        {
            if (words[1] == "on" || words[1] == "off")
            {
                RunApp(() => Android.Locations.LocationManager.SetGpsEnabled(words[1] == "on"));
                SaveDeviceState();
                return;
            }
            double latitude = double.Parse(words[1], CultureInfo.InvariantCulture);
            double longitude = double.Parse(words[2], CultureInfo.InvariantCulture);
            float speed = words.Length > 3 ? float.Parse(words[3], CultureInfo.InvariantCulture) : 0f;
            float accuracy = words.Length > 4 ? float.Parse(words[4], CultureInfo.InvariantCulture) : 10f;
            Android.Locations.LocationManager.Feed(latitude, longitude, speed, accuracy);
        }

        private void Broadcast(string[] words)
        {
            var intent = new Intent(words[1]);
            foreach (var pair in words.Skip(2))
            {
                var equals = pair.IndexOf('=');
                var key = pair.Substring(0, equals);
                var value = pair.Substring(equals + 1);
                if (key == "device")
                    intent.PutExtra(BluetoothDevice.ExtraDevice, BluetoothAdapter.DefaultAdapter.GetRemoteDevice(value));
                else
                    intent.PutExtra(key, value);
            }
            if (intent.Action == Intent.ActionPowerConnected || intent.Action == Intent.ActionPowerDisconnected)
            {
                ActivityThread.PowerConnected = intent.Action == Intent.ActionPowerConnected;
                SaveDeviceState();
            }
            ActivityThread.SendBroadcast(intent);
        }

        private void SaveDeviceState()
        {
            var lines = new List<string>
            {
                "gps " + (ActivityThread.GpsEnabled ? "on" : "off"),
                "power " + (ActivityThread.PowerConnected ? "on" : "off")
            };
            lines.AddRange(BluetoothAdapter.DefaultAdapter.BondedDevices.Select(d => "bluetooth " + d.Address + " " + d.Name));
            File.WriteAllLines(DeviceStateFile, lines);
        }

        /// <summary>
        /// Device settings survive a restart of the app (they belong to the phone).
        /// </summary>
        private void RestoreDeviceState()
        {
            if (!File.Exists(DeviceStateFile))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(DeviceStateFile))
            {
                var words = line.Split(' ');
                if (words[0] == "gps") ActivityThread.GpsEnabled = words[1] == "on";
                if (words[0] == "power") ActivityThread.PowerConnected = words[1] == "on";
                if (words[0] == "bluetooth") BluetoothAdapter.AddBondedDevice(words[1], string.Join(" ", words.Skip(2)));
            }
        }

        #endregion

        #region Printing

        private void PrintScreen()
        {
            var activity = ActivityThread.Foreground;
            lastForeground = activity;
            if (activity == null)
            {
                output.WriteLine("(no activity)");
            }
            else
            {
                output.WriteLine(activity.GetType().Name + (string.IsNullOrEmpty(activity.Title) ? string.Empty : " \"" + activity.Title + "\""));
                if (activity.ContentRoot != null)
                {
                    PrintView(activity.ContentRoot, 1);
                }
                var settings = activity as PreferenceActivity;
                if (settings != null)
                {
                    foreach (var preference in settings.ScreenPreferences)
                    {
                        output.WriteLine(new string(' ', (preference.Depth + 1) * 2) + "pref #" + preference.Key + " " + Quote(preference.Title)
                            + (string.IsNullOrEmpty(preference.Summary) ? string.Empty : " " + Quote(preference.Summary))
                            + (preference.ScreenValue == null ? string.Empty : " = " + Quote(preference.ScreenValue))
                            + (preference.Enabled ? string.Empty : " [disabled]"));
                    }
                }
                PrintDialog();
                foreach (var item in Items(activity.OptionsMenu))
                {
                    output.WriteLine("menu #" + IdName(item.ItemId) + " " + Quote(item.TitleFormatted) + (item.IsEnabled ? string.Empty : " [disabled]"));
                }
                var actionBar = activity.ActionBar;
                for (int i = 0; i < actionBar.TabCount; i++)
                {
                    output.WriteLine("tab [" + i + "] " + Quote(actionBar.Tabs[i].Text) + (actionBar.SelectedTab == actionBar.Tabs[i] ? " [selected]" : string.Empty));
                }
            }
            PrintEvents();
        }

        private static IEnumerable<IMenuItem> Items(IMenu menu)
        {
            for (int i = 0; i < menu.Size(); i++)
            {
                if (menu.GetItem(i).IsVisible)
                {
                    yield return menu.GetItem(i);
                }
            }
        }

        private void PrintDialog()
        {
            var dialog = ActivityThread.TopDialog;
            if (dialog == null)
            {
                return;
            }
            output.WriteLine("dialog " + dialog.GetType().Name + " " + Quote(dialog.Title) + (dialog.Message == null ? string.Empty : " " + Quote(dialog.Message)));
            if (dialog.ContentView != null)
            {
                PrintView(dialog.ContentView, 2);
                if (dialog.Items.Count == 0)
                {
                    var checkables = Checkables(dialog.ContentView).ToList();
                    for (int i = 0; i < checkables.Count; i++)
                    {
                        output.WriteLine("  [" + i + "] " + Quote(checkables[i].ScreenText) + (((ICheckable)checkables[i]).Checked ? " [checked]" : string.Empty));
                    }
                }
            }
            for (int i = 0; i < dialog.Items.Count; i++)
            {
                output.WriteLine("  [" + i + "] " + Quote(dialog.Items[i]));
            }
            foreach (var button in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
            {
                var view = dialog.GetButton((int)button);
                if (view != null)
                {
                    output.WriteLine("  " + button.ToString().ToLowerInvariant() + " " + Quote(view.Text));
                }
            }
        }

        private void PrintEvents()
        {
            string last = null;
            foreach (var screen in Take(ActivityThread.ScreensShown))
            {
                if (screen != last)
                {
                    output.WriteLine("on " + screen);
                    last = screen;
                }
            }
            if (ActivityThread.Foreground != lastForeground)
            {
                lastForeground = ActivityThread.Foreground;
                if (lastForeground == null)
                {
                    output.WriteLine("on (no activity)");
                }
            }
            foreach (var toast in Take(Toast.Shown))
            {
                output.WriteLine("toast " + Quote(toast));
            }
            foreach (var notification in Take(NotificationManager.Posted))
            {
                output.WriteLine("notification " + notification);
            }
            foreach (var intent in Take(ActivityThread.OutsideIntents))
            {
                output.WriteLine("intent " + intent);
            }
            foreach (var script in Take(Android.Webkit.WebView.JavaScriptCalls))
            {
                output.WriteLine("javascript " + script.Substring("javascript:".Length));
            }
            foreach (var change in Take(ActivityThread.ServiceChanges))
            {
                output.WriteLine("service " + change);
            }
            foreach (var result in Take(ActivityThread.OutsideResults))
            {
                output.WriteLine("result " + result);
            }
            foreach (var crash in Take(ActivityThread.Crashes))
            {
                output.WriteLine("crash " + crash);
            }
        }

        private static List<string> Take(List<string> list)
        {
            lock (list)
            {
                var items = list.ToList();
                list.Clear();
                return items;
            }
        }

        private void PrintView(View view, int depth)
        {
            bool shown = view.Visibility == ViewStates.Visible;
            bool print = view.Id != 0 || view.ScreenText != null || view is AdapterView || (view.GetType().Assembly != typeof(View).Assembly);
            if (print)
            {
                var line = new StringBuilder(new string(' ', depth * 2));
                line.Append(view.GetType().Name);
                if (view.Id != 0)
                {
                    line.Append(" #").Append(IdName(view.Id));
                }
                if (view.ScreenText != null)
                {
                    line.Append(' ').Append(Quote(view.ScreenText));
                }
                var textView = view as TextView;
                if (textView != null && string.IsNullOrEmpty(textView.Text) && !string.IsNullOrEmpty(textView.Hint))
                {
                    line.Append(" hint ").Append(Quote(textView.Hint));
                }
                var compound = view as ICheckable;
                if (compound != null && compound.Checked)
                {
                    line.Append(" [checked]");
                }
                if (!view.Enabled)
                {
                    line.Append(" [disabled]");
                }
                if (!shown)
                {
                    line.Append(" [hidden]");
                }
                output.WriteLine(line);
                depth++;
            }
            if (!shown)
            {
                return;
            }
            var adapterView = view as AdapterView;
            if (adapterView != null)
            {
                PrintItems(adapterView, depth);
                return;
            }
            var autoComplete = view as AutoCompleteTextView;
            if (autoComplete != null && autoComplete.IsPopupShowing)
            {
                for (int i = 0; i < autoComplete.DropDownItems.Count; i++)
                {
                    output.WriteLine(new string(' ', depth * 2) + "[" + i + "] " + Quote(autoComplete.DropDownItems[i]));
                }
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    PrintView(group.GetChildAt(i), depth);
                }
            }
        }

        private static List<View> ListItemViews(ListView list)
        {
            var views = list.HeaderViews.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                views.Add(list.ItemView(i));
            }
            views.AddRange(list.FooterViews);
            return views;
        }

        private void PrintItems(AdapterView adapterView, int depth)
        {
            var list = adapterView as ListView;
            var views = list != null ? ListItemViews(list) : Enumerable.Range(0, adapterView.Count).Select(adapterView.ItemView).ToList();
            for (int i = 0; i < views.Count; i++)
            {
                var texts = Texts(views[i]).ToList();
                var line = new string(' ', depth * 2) + "[" + i + "] " + Quote(string.Join(" | ", texts));
                if (list == null && i == adapterView.SelectedItemPosition)
                {
                    line += " [selected]";
                }
                output.WriteLine(line);
            }
        }

        private static IEnumerable<string> Texts(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            if (!string.IsNullOrEmpty(view.ScreenText))
            {
                yield return view.ScreenText;
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var text in Texts(group.GetChildAt(i)))
                    {
                        yield return text;
                    }
                }
            }
        }

        private static string IdName(int id)
        {
            try
            {
                return Resources.System.GetResourceEntryName(id);
            }
            catch (Resources.NotFoundException)
            {
                return "0x" + id.ToString("x");
            }
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\n", "\\n") + "\"";
        }

        #endregion
    }
}
