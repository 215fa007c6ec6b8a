// Stand-in for the phone and its Xamarin.Forms platform, which can't run here: it runs the real App in a
// terminal. One main-thread loop runs start-up, commands, timer ticks and the continuations of awaits; the page
// on screen and each alert are printed on the console; commands come from the caller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsolePhone
{
    public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
    {
        public const string Usage = "commands: type <placeholder>=<text> | tap <button> | tab <title> | back | location <latitude> <longitude> | quit";

        readonly Channel<Action> queue = Channel.CreateUnbounded<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Thread thread;
        Application app;
        Page shown;
        string screen;

        public Phone(Func<Application> createApp)
        {
            Geolocation.Current = null;
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("alert: " + alert.Title + " | " + alert.Message + " | " + alert.Cancel);
                // Every alert is answered at once with false, the cancel result, and nothing waits
                // for a tap. On a phone, the alert's task completes only when the user picks a
                // button.
                alert.SetResult(false);
            });
            thread = new Thread(Loop);
            thread.Start();
            Post(_ =>
            {
                app = createApp();
                app.SendStart();
            }, null);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (queue.Reader.WaitToReadAsync().AsTask().Result)
            {
                while (queue.Reader.TryRead(out Action action))
                {
                    action();
                    Show();
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Writer.TryWrite(() => d(state));
        }

        public void Command(string line)
        {
            Post(_ => Run(line), null);
        }

        public void Quit()
        {
            Post(_ => queue.Writer.Complete(), null);
            thread.Join();
            lock (timers)
            {
                timers.ForEach(timer => timer.Dispose());
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        void Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            var views = Views(OnTab).ToList();

            if (words[0] == "type" && rest.Contains('=') && views.OfType<Entry>().FirstOrDefault(e => e.Placeholder == rest.Split('=')[0]) is Entry entry)
            {
                entry.Text = rest.Substring(rest.IndexOf('=') + 1);
            }
            else if (words[0] == "tap" && views.OfType<Button>().FirstOrDefault(b => b.Text == rest) is Button button)
            {
                ((IButtonController)button).SendClicked();
            }
            else if (words[0] == "tab" && shown is TabbedPage tabbed && tabbed.Children.FirstOrDefault(p => p.Title == rest) is Page tab)
            {
                tabbed.CurrentPage = tab;
            }
            else if (words[0] == "back")
            {
                shown.Navigation.PopAsync();
            }
            else if (words[0] == "location" && rest.Split(' ') is string[] at && at.Length == 2
                && double.TryParse(at[0], out double latitude) && double.TryParse(at[1], out double longitude))
            {
                Geolocation.Current = new Location(latitude, longitude);
            }
            else
            {
                Console.WriteLine(Usage);
            }
        }

        // What the platform does after each step: Disappearing and Appearing when the page on screen changes,
        // the pages on screen platform-enabled (their alerts then reach the phone), and the screen reprinted.
        void Show()
        {
            Page page = app.MainPage is NavigationPage navigation ? navigation.CurrentPage : app.MainPage;
            Page left = shown;
            shown = page;
            Print();
            foreach (Page onScreen in Pages(app.MainPage))
            {
                onScreen.IsPlatformEnabled = true;
            }
            if (page != left)
            {
                left?.SendDisappearing();
                page.SendAppearing();
                Print();
            }
        }

        // The page whose views are on screen: a TabbedPage's current tab.
        Page OnTab => shown is TabbedPage tabs ? tabs.CurrentPage : shown;

        static IEnumerable<Page> Pages(Page page)
        {
            var inside = page is NavigationPage navigation ? navigation.Navigation.NavigationStack
                : page is TabbedPage tabs ? tabs.Children : Enumerable.Empty<Page>();
            return new[] { page }.Concat(inside.SelectMany(Pages));
        }

        static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<Element>();
            }
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Views));
        }

        void Print()
        {
            var lines = new List<string> { "== " + shown.Title + " ==" };
            if (shown is TabbedPage tabs)
            {
                lines.Add("tabs: " + string.Join(" ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
            }
            foreach (Element view in Views(OnTab))
            {
                switch (view)
                {
                    case Image image:
                        lines.Add("image: " + (image.Source as FileImageSource)?.File);
                        break;
                    case Label label:
                        lines.Add("label: " + label.Text);
                        break;
                    case Entry entry:
                        lines.Add("entry: " + entry.Placeholder + " = " + entry.Text);
                        break;
                    case Button button:
                        lines.Add("button: " + button.Text);
                        break;
                    case WebView web:
                        lines.Add("web: " + (web.Source as UrlWebViewSource)?.Url);
                        break;
                }
            }
            string now = string.Join(Environment.NewLine, lines);
            if (now != screen)
            {
                screen = now;
                Console.WriteLine(now);
            }
        }

        // IPlatformServices: real bodies where Xamarin.Forms calls them here, and the main thread.

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            Post(_ => action(), null);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
            lock (timers)
            {
                timers.Add(timer);
            }
        }

        public IResourceDictionary GetSystemResources()
        {
            // Returns an empty dictionary, where a Xamarin.Forms platform returns its system
            // styles.
            return new ResourceDictionary();
        }

        /// <summary>
        /// Each member from here to the end throws NotSupportedException, where a platform's
        /// services answer them; RuntimePlatform, for one, is "Android" on Android. Forms code that
        /// reads any of them fails under the console phone.
        /// </summary>
        public bool IsInvokeRequired => throw new NotSupportedException();

        public string RuntimePlatform => throw new NotSupportedException();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
