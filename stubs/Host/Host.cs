// Stand-in for the phone platform (Xamarin.Forms' Android or iOS head and its native web view): it plays
// Forms.Init, gives App a main thread, renders MainPage's WebView as a page of Debian's Chromium through
// Playwright and its ActivityIndicator as console lines, and serves http://shop.example/ from stubs/shop.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Playwright;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelbeVan
{
    public class Host : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IWebViewDelegate, IAsyncDisposable
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly TaskCompletionSource started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private Thread mainThread;
        private IPlaywright playwright;
        private IBrowser browser;
        private WebView webView;
        private bool stopped;
        private bool ignoreSource;
        public IPage Page;
        public App App;
        public readonly ConcurrentQueue<bool> Spinner = new ConcurrentQueue<bool>();

        public static async Task Main(string[] args)
        {
            await Start(args.FirstOrDefault() ?? "Android");
            await Task.Delay(Timeout.Infinite);
        }

        public static async Task<Host> Start(string platform)
        {
            var host = new Host { RuntimePlatform = platform };
            await host.Open();
            return host;
        }

        private async Task Open()
        {
            playwright = await Playwright.CreateAsync();
            browser = await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions
            {
                ExecutablePath = "/usr/bin/chromium",
                Headless = Environment.GetEnvironmentVariable("DISPLAY") == null
            });
            Page = await browser.NewPageAsync();
            await Page.RouteAsync("http://shop.example/**", route =>
            {
                var path = new Uri(route.Request.Url).AbsolutePath.TrimStart('/');
                return route.FulfillAsync(new RouteFulfillOptions { Path = Path.Combine(AppContext.BaseDirectory, "shop", path == "" ? "index.html" : path) });
            });
            Page.Request += (_, request) =>
            {
                if (request.IsNavigationRequest && request.Frame == Page.MainFrame)
                {
                    BeginInvokeOnMainThread(() => ((IWebViewController)webView).SendNavigating(
                        new WebNavigatingEventArgs(WebNavigationEvent.NewPage, webView.Source, request.Url)));
                }
            };
            Page.Load += (_, loaded) => BeginInvokeOnMainThread(() =>
            {
                ignoreSource = true;
                webView.SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = loaded.Url });
                ignoreSource = false;
                ((IWebViewController)webView).SendNavigated(
                    new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, loaded.Url, WebNavigationResult.Success));
            });
            mainThread = new Thread(Run) { IsBackground = true };
            mainThread.Start();
            await started.Task;
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            App = new App();
            var spinner = App.MainPage.Descendants().OfType<ActivityIndicator>().First();
            spinner.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == ActivityIndicator.IsRunningProperty.PropertyName)
                {
                    Spinner.Enqueue(spinner.IsRunning);
                    Console.WriteLine("spinner: " + (spinner.IsRunning ? "running" : "stopped"));
                }
            };
            webView = App.MainPage.Descendants().OfType<WebView>().First();
            ((IWebViewController)webView).EvaluateJavaScriptRequested += Evaluate;
            webView.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && !ignoreSource)
                {
                    webView.Source?.Load(this);
                }
            };
            webView.Source?.Load(this);
            started.SetResult();
            foreach (var action in queue.GetConsumingEnumerable())
            {
                if (!stopped)
                {
                    action();
                }
            }
        }

        private async Task<string> Evaluate(string script)
        {
            while (true)
            {
                try
                {
                    return JsonSerializer.Serialize(await Page.EvaluateAsync<JsonElement?>(script));
                }
                catch (PlaywrightException e) when (e.Message.Contains("context was destroyed"))
                {
                }
                catch (PlaywrightException)
                {
                    return "null";
                }
            }
        }

        public void LoadUrl(string url) => Page.GotoAsync(url);

        /// <summary>
        /// baseUrl is ignored here, unlike the Android and iOS renderers, which load the HTML with
        /// it as the base for relative links.
        /// </summary>
        public void LoadHtml(string html, string baseUrl) => Page.SetContentAsync(html);

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public void StartTimer(TimeSpan interval, Func<bool> callback) => BeginInvokeOnMainThread(async () =>
        {
            do
            {
                await Task.Delay(interval);
            }
            while (callback());
        });

        public string RuntimePlatform { get; private set; }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// The theme is fixed at Light here, whereas the real platforms report the device's current
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// An empty dictionary here, unlike the real platforms, which fill it with the built-in
        /// styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public async ValueTask DisposeAsync()
        {
            stopped = true;
            await browser.CloseAsync();
            playwright.Dispose();
        }

        /// <summary>
        /// Throws here, whereas the real platforms return a ticker that drives animations, so
        /// animations cannot run under this host.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
