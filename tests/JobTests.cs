/*
 * Runs each job of the app end to end against one static site replacement on a free loopback port,
 * shared by all tests. Each test gets a fresh Phone running a new App, whose console output is
 * captured in screen. A test sends commands with Do, then checks with See, which finds each
 * expected text in order after the previous match, and with SiteWrote, the site's mail and
 * check-in lines, cleared before every test. The site's address and the storage folder are set in
 * environment variables once, before any phone starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CongregationSite;
using ConsolePhone;
using EvroDex;
using Xunit;

// The jobs of the app, each run as a user runs it: the real App on the console phone, against the site
// replacement on 127.0.0.1, read from what the phone shows and what the site wrote.
public class JobTests : IDisposable
{
    /// <summary>
    /// The tests treat these coordinates as the church: the app shows "At church" for them, and
    /// "Not at church" for 39.1 -84.5.
    /// </summary>
    const string Church = "location 39.3415 -84.2155";
    static readonly StringWriter site = new StringWriter();
    /// <summary>
    /// The site writes from its listener task while tests read. SiteWrote and the constructor lock
    /// this synchronized wrapper, the same object its writes lock, so a read never overlaps a
    /// write.
    /// </summary>
    static readonly TextWriter siteOutput = TextWriter.Synchronized(site);
    /// <summary>
    /// Settings and other local data of every phone go into this temporary folder, which Dispose
    /// deletes after each test.
    /// </summary>
    static readonly string storage = Directory.CreateTempSubdirectory().FullName;
    static readonly string address;
    static readonly Site server;

    static JobTests()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // the site can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the file store's
        // local storage, and SettingsFile, land under storage.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", storage);
        address = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("EVRODEX_SITE", address);
        server = new Site(Path.Combine(AppContext.BaseDirectory, "families.csv"), port, siteOutput);
        server.Start();
    }

    /// <summary>
    /// Replaces the console for this test; Phone prints each screen and each alert there.
    /// </summary>
    readonly StringWriter screen = new StringWriter();
    Phone phone;
    /// <summary>
    /// Index into screen's text just past the last match of See, so later checks only look at
    /// output after it.
    /// </summary>
    int seen;

    public JobTests()
    {
        Console.SetOut(screen);
        // The site and its output are static and shared, so the previous test's mails and
        // check-ins are cleared here.
        lock (siteOutput)
        {
            site.GetStringBuilder().Clear();
        }
        phone = new Phone(() => new App());
        // As a user does, look at the login page a moment: the app loads its saved settings meanwhile.
        See("== Login ==");
        // Polls every 50 ms for up to 5 s until the settings file exists, then waits 300 ms more,
        // before the first command is sent.
        for (var until = DateTime.Now.AddSeconds(5); !File.Exists(SettingsFile) && DateTime.Now < until; Thread.Sleep(50))
        {
        }
        Thread.Sleep(300);
    }

    public void Dispose()
    {
        phone.Quit();
        Directory.Delete(storage, true);
    }

    void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            phone.Command(command);
        }
    }

    // Waits until the phone shows the text after what was seen before, and moves past it.
    void See(string text, int seconds = 5)
    {
        for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(50))
        {
            string shown = Shown();
            // Searching from seen makes order matter: for example, after "== Login ==" is matched,
            // a second See for it fails unless the login page is printed again.
            int at = shown.IndexOf(text, seen, StringComparison.Ordinal);
            if (at >= 0)
            {
                seen = at + text.Length;
                return;
            }
        }
        // The failure message shows only the output after the last match, where the expected text
        // was looked for.
        Assert.Fail("not shown: " + text + "\n--- after: ---\n" + Shown().Substring(seen));
    }

    string Shown()
    {
        // Console.SetOut wraps screen in a synchronized writer, and locking Console.Out, that
        // wrapper, keeps the phone thread from writing mid-read.
        lock (Console.Out)
        {
            return screen.ToString();
        }
    }

    string SiteWrote()
    {
        lock (siteOutput)
        {
            return site.ToString();
        }
    }

    /// <summary>
    /// The new Phone starts a new App on the same storage folder, so settings saved by the first
    /// one are still there.
    /// </summary>
    void Restart()
    {
        phone.Quit();
        phone = new Phone(() => new App());
    }

    static string SettingsFile => Path.Combine(storage, "Settings", "settings.txt");

    [Fact]
    public void StartShowsTheLoginPage()
    {
        See("image: logo.jpg\nlabel: Welcome to the GARDAVO Member's App!");
        See("entry: Family Passcode = \nbutton: Go!\nlabel: I Forgot My Family's Passcode\nentry: Your Email = \n"
            + "button: Send Passcode\nbutton: Continue As Guest");
    }

    [Fact]
    public void LoginShowsTheFamilysTabsAndSavesItsId()
    {
        Do("type Family Passcode=grace", "tap Go!");
        See("[loading] Please wait...");
        See("== Welcome ==\ntabs: [DCC] Sermons Directory Announcements");
        See("web: " + address + "/dcc/checkin/index/12");
        // After login the settings file holds just the family's id, 12 for passcode grace, the
        // same id that ends the check-in page's address.
        Assert.Equal("12", File.ReadAllText(SettingsFile));
    }

    [Fact]
    public void LoginAlertsOnAnEmptyOrUnknownPasscode()
    {
        Do("tap Go!");
        See("alert: Something Went Wrong! | Enter your passcode. | Ok");
        Do("type Family Passcode=wrong", "tap Go!");
        See("alert: Something Went Wrong! | We couldn't find the passcode you entered. | Ok");
        Assert.DoesNotContain("== Welcome ==", Shown());
    }

    [Fact]
    public void ASavedFamilyGoesStraightToItsTabs()
    {
        Do("type Family Passcode=mercy", "tap Go!");
        See("/dcc/checkin/index/27");
        Restart();
        See("== Welcome ==");
        See("/dcc/checkin/index/27");
    }

    [Fact]
    public void SendPasscodeMailsTheFamilyItsPasscode()
    {
        Do("type Your Email=brown@example.org", "tap Send Passcode");
        See("alert: Success! | Your family passcode has been emailed to you. | Ok");
        Assert.Contains("mail to brown@example.org: Your family passcode is hope", SiteWrote());
    }

    [Fact]
    public void SendPasscodeAlertsOnAnEmptyOrUnknownEmail()
    {
        Do("tap Send Passcode");
        See("alert: Something Went Wrong! | Enter your email address. | Ok");
        Do("type Your Email=nobody@example.org", "tap Send Passcode");
        See("alert: Something Went Wrong! | We couldn't find the email address you entered. | Ok");
        Assert.DoesNotContain("mail to", SiteWrote());
    }

    [Fact]
    public void GuestGetsTheRegisterPageWithoutTheDirectory()
    {
        Do("tap Continue As Guest");
        See("web: " + address + "/dcc/#register");
        See("alert: Directory Unavailable | The Directory tab is not available.");
        Do("tab Directory");
        See("tabs: DCC Sermons [Directory] Announcements\n");
        // After the Directory tab is chosen, no web view is shown for it.
        Assert.DoesNotContain("web:", Shown().Substring(seen));
    }

    [Fact]
    public void GuestIsNeverCheckedInEvenAtTheChurch()
    {
        Do(Church, "tap Continue As Guest");
        See("label: 39.3415 -84.2155 1\nlabel: Not at church");
        // The number after the coordinates moves from 1 to 2 between screens; the test waits up to
        // 15 s for the second one.
        See("label: 39.3415 -84.2155 2\nlabel: Not at church", 15);
        Assert.DoesNotContain("check-in", SiteWrote());
    }

    [Fact]
    public void AMembersTabsShowTheSitesPages()
    {
        Do("type Family Passcode=hope", "tap Go!");
        See("== Welcome ==");
        Do("tab Sermons");
        See("tabs: DCC [Sermons] Directory Announcements\nweb: " + address + "/partners/outlines/index/mobile");
        Do("tab Directory");
        See("web: " + address + "/partners/directory/index/mobile/31");
        Do("tab Announcements");
        See("web: " + address + "/partners/announcements");
    }

    [Fact]
    public void AMemberAtTheChurchIsCheckedIn()
    {
        Do(Church, "type Family Passcode=grace", "tap Go!");
        See("alert: Success! | You have been checked in! | Ok");
        See("label: 39.3415 -84.2155 1\nlabel: At church  Checked in");
        Assert.Contains("check-in of family 12", SiteWrote());
    }

    [Fact]
    public void AMemberIsCheckedInOncePerArrivalAndAgainAfterAFailedCheckIn()
    {
        // Traces one member: away (1), arrives and is checked in (2), stays without a new check-in
        // (3), leaves (4), arrives while the site is down so check-in fails (5), then is checked
        // in once the site is back (6).
        Do("location 39.1 -84.5", "type Family Passcode=grace", "tap Go!");
        See("label: 39.1 -84.5 1\nlabel: Not at church");
        Do(Church);
        See("label: 39.3415 -84.2155 2\nlabel: At church  Checked in", 15);
        See("label: 39.3415 -84.2155 3\nlabel: At church \n", 15);
        Do("location 39.1 -84.5");
        See("label: 39.1 -84.5 4\nlabel: Not at church", 15);
        // Stopping the listener makes the next check-in request fail. The finally block restarts
        // it, because the static site is shared by every later test.
        server.Stop();
        try
        {
            Do(Church);
            See("label: 39.3415 -84.2155 5\nlabel: At church \n", 15);
            See("[loading done]");
        }
        finally
        {
            server.Start();
        }
        See("alert: Success! | You have been checked in! | Ok", 15);
        See("label: 39.3415 -84.2155 6\nlabel: At church  Checked in");
        // Splitting on the line and subtracting one counts its occurrences: two check-ins give
        // three pieces.
        Assert.Equal(2, SiteWrote().Split("check-in of family 12").Length - 1);
    }
}
