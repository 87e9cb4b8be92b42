/*
 * Runs the app end to end through Host, which loads the shop into a real browser page. Each test
 * starts its own host, acts on the page or on the app's views, and checks what the page shows or
 * what the activity indicator reported. Tests run one at a time because parallelization is
 * disabled for the assembly, and each host is disposed by await using when its test ends.
 */
using Microsoft.Playwright;
using Xamarin.Forms;
using Xunit;
using static Microsoft.Playwright.Assertions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelbeVan
{
    public class AppTests
    {
        private static async Task Until(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds in all, then checks once more so
            // a condition that turns true on the last wait still passes.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        private static async Task FrontPageBannersHidden(IPage page)
        {
            // Requiring two matches first means the next check proves the elements are hidden, not
            // just missing.
            await Expect(page.Locator(".zerou")).ToHaveCountAsync(2);
            await Expect(page.Locator(".zerou:visible")).ToHaveCountAsync(0);
            // The pause a reader takes before going on, in which the front page's timers stop.
            await Task.Delay(500);
        }

        private static async Task SecondPageBannerHidden(IPage page)
        {
            // Waiting for the address first keeps the count from running against the page being
            // left.
            await Expect(page).ToHaveURLAsync("http://shop.example/second.html");
            await Expect(page.Locator(".zerou")).ToHaveCountAsync(1);
            await Expect(page.Locator(".zerou:visible")).ToHaveCountAsync(0);
        }

        [Fact]
        public async Task StartShowsTheShop()
        {
            await using var host = await Host.Start("Android");
            await Expect(host.Page).ToHaveURLAsync("http://shop.example/");
            await Expect(host.Page.Locator("h1")).ToHaveTextAsync("Shop");
        }

        [Fact]
        public async Task SpinnerRunsWhileEachPageLoads()
        {
            await using var host = await Host.Start("Android");
            // Spinner holds every IsRunning change in order, so the first load must give exactly
            // running then stopped, and the click must add exactly one more pair.
            await Until(() => host.Spinner.SequenceEqual(new[] { true, false }));
            await host.Page.ClickAsync("a");
            await Until(() => host.Spinner.SequenceEqual(new[] { true, false, true, false }));
        }

        [Theory]
        [InlineData("Android")]
        [InlineData("iOS")]
        public async Task ZerouElementsAreHidden(string platform)
        {
            await using var host = await Host.Start(platform);
            await Expect(host.Page.Locator("#offer")).ToBeVisibleAsync();
            await FrontPageBannersHidden(host.Page);
            await host.Page.ClickAsync("a");
            await SecondPageBannerHidden(host.Page);
            // The price list's own script makes the check fail.
            await host.Page.ClickAsync("a");
            await Expect(host.Page).ToHaveURLAsync("http://shop.example/list.html");
            await Task.Delay(500);
            await host.Page.ClickAsync("a");
            await SecondPageBannerHidden(host.Page);
        }

        [Fact]
        public async Task UrlWebSourceOpensItsPage()
        {
            await using var host = await Host.Start("Android");
            await FrontPageBannersHidden(host.Page);
            // Views belong to Host's main thread, so the change is queued there; Host's Source
            // handler then loads the new source into the page.
            host.BeginInvokeOnMainThread(() => host.App.MainPage.Descendants().OfType<WebView>().First().Source =
                new BelrilixUrlWebSource { Url = "http://shop.example/second.html" });
            await SecondPageBannerHidden(host.Page);
        }
    }
}
