/*
 * Each test seeds an App with catalogue, cache and prefs as it needs, runs a script of example
 * commands, then checks the captured screens, the log, the saved prefs or the bucket files. The
 * waits in a script are real time and give downloads, dialogs and uploads room to finish before
 * the next command or show. Values pulls one control's field out of a screen in display order, so
 * row indexes in assertions follow the on-screen sort. ConsentGiven presets prefs for tests about
 * other features.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>One test a feature, through the example's scenes, then the branches they rest on.</summary>
public class SoundboardTests
{
    /// <summary>
    /// Consent collected and granted and the rate prompt already answered, as earlier launches
    /// would leave them.
    /// </summary>
    const string ConsentGiven = "{\"EEAConsentCollected\":1,\"EEAConsentResult\":1,\"HasClickedRateMe\":1}";

    /// <summary>
    /// Captures the rest of each line after " control: " in screen order, quotes included, so a row
    /// reading Name: "BRUH" yields "BRUH" with its quotes; the leading space keeps Name from
    /// matching SampleName.
    /// </summary>
    static string[] Values(string screen, string control)
    {
        return Regex.Matches(screen, " " + control + ": (.*)").Select(m => m.Groups[1].Value).ToArray();
    }

    // Start
    [Fact]
    public void StartWithoutCacheDownloadsTheCatalogueThenOpensTheMainScene()
    {
        // Without a cache the loading screen is still up after one second; six seconds later the
        // main scene lists the sounds.
        var app = new App(cached: false).Run("wait 1\nshow\nwait 6\nshow");
        Assert.Contains("LoadingText: \"Loading...\"", app.Screens[0]);
        Assert.Contains("Name: \"BRUH\"", app.Screens[1]);
        Assert.True(File.Exists(Path.Combine(app.Persist, "blixx", "sfx.json")));
        var prefs = app.Prefs;
        // One launch leaves LoadCount at 1 and SortType at 1, with no consent recorded because the
        // default lookup fails.
        Assert.Equal(new[] { 0, 0, 1, 0, 1 }, new[] { "EEAConsentCollected", "EEAConsentResult", "LoadCount", "HasClickedRateMe", "SortType" }.Select(k => prefs[k]));
    }

    [Fact]
    public void FirstStartWhoseDownloadFailsStillOpensTheMainSceneThatTriesAgain()
    {
        var app = new App(cached: false);
        // Removing the bucket's catalogue makes the download fail; within seven seconds the log
        // shows two requests for it, the first and one retry.
        File.Delete(Path.Combine(app.Bucket, "sfx.json"));
        app.Run("wait 7");
        Assert.Equal(2, Regex.Matches(app.Log, "name: sfx.json").Count);
    }

    [Fact]
    public void StartWithCacheOpensTheMainSceneAtOnce()
    {
        Assert.Contains("Name: \"BRUH\"", new App().Run("wait 0.5\nshow").Screens[0]);
    }

    [Fact]
    public void StartOfflineSaysSoAndStays()
    {
        // Offline, the loading text changes and the content list never appears.
        string screen = new App().Run("wait 0.5\nshow", offline: true).Screens[0];
        Assert.Contains("LoadingText: \"No internet connection available\"", screen);
        Assert.DoesNotContain("ContentView", screen);
    }

    // Consent decision from the geolocation lookup
    [Theory]
    [InlineData("{\"status\":\"success\",\"countryCode\":\"DE\"}", 1, 1, 0)]
    [InlineData("{\"status\":\"success\",\"countryCode\":\"NO\"}", 1, 1, 0)]
    [InlineData("{\"status\":\"success\",\"countryCode\":\"US\"}", 0, -1, 1)]
    [InlineData(null, -1, -1, 0)]
    public void LookupDecidesWhetherConsentIsRequired(string geolocation, int required, int fromEEA, int collected)
    {
        // Each run makes exactly one lookup, which reaches the proxy with an absolute URL in its
        // request line.
        var app = new App(cached: false).Run("wait 1", geolocation);
        var prefs = app.Prefs;
        Assert.Equal("GET http://ip-api.com/json HTTP/1.1", app.Lookups.Single());
        // -1 means the key was never written: a failed lookup writes neither key, and the US row
        // writes EEAConsentRequired 0 but no IsFromEEA.
        Assert.Equal(required, prefs.GetValueOrDefault("EEAConsentRequired", -1));
        Assert.Equal(fromEEA, prefs.GetValueOrDefault("IsFromEEA", -1));
        // Only the non-EEA row records consent as collected and granted, and only then are both
        // ads requested with npa=0.
        Assert.Equal(collected, prefs["EEAConsentCollected"]);
        Assert.Equal(collected, prefs["EEAConsentResult"]);
        Assert.Equal(collected == 1, app.Log.Contains("InterstitialAd.LoadAd npa=0") && app.Log.Contains("BannerView.LoadAd npa=0"));
    }

    // The sound list
    [Fact]
    public void SoundListShowsEnabledSoundsSortedByLikesThenTheDownloadedList()
    {
        var app = new App();
        // The two new zero-like entries exist only in the bucket, so the first screen comes from
        // the cache and the second from the download seven seconds later.
        App.Catalogue(app.Bucket, App.Sounds.Append(App.Entry(2024010220500001, "NEW ONE", "boom.mp3", 5, 0)).Append(App.Entry(2024010220500002, "NEW TWO", "boom.mp3", 5, 0)));
        app.Run("wait 0.5\nshow\nwait 7\nshow");
        string first = app.Screens[0];
        // Descending likes; HIDDEN is left out despite having the most, because it is disabled.
        Assert.Equal(new[] { "\"BRUH\"", "\"SIREN\"", "\"BOOM\"", "\"DOG\"", "\"DRUMS\"" }, Values(first, "Name"));
        // Counts are abbreviated: 2000000 shows as 2M, 1500 as 1.5K, and values under a thousand
        // as they are.
        Assert.Equal(new[] { "\"2M\"", "\"1.5K\"", "\"300\"", "\"12\"", "\"7\"" }, Values(first, "LikeCount"));
        // Icons follow each row's category: BRUH 3 meme, SIREN 1 alert, BOOM 5 sfx, DOG 2 animal,
        // DRUMS 4 music.
        Assert.Equal(new[] { "<meme>", "<alert>", "<sfx>", "<animal>", "<music>" }, Regex.Matches(first, "Button: (.*)").Select(m => m.Groups[1].Value));
        Assert.Contains("ContentView: height 1280", first);
        Assert.Contains("\"NEW TWO\"", Values(app.Screens[1], "Name"));
        // Seven rows instead of five raise the height by 440, from 1280 to 1720.
        Assert.Contains("ContentView: height 1720", app.Screens[1]);
    }

    [Fact]
    public void SortTypeFourSortsByName()
    {
        // SortType 4 orders rows by name, ascending.
        var names = Values(new App(prefs: "{\"SortType\":4}").Run("wait 0.5\nshow").Screens[0], "Name");
        Assert.Equal(new[] { "\"BOOM\"", "\"BRUH\"", "\"DOG\"", "\"DRUMS\"", "\"SIREN\"" }, names);
    }

    // The consent dialog
    [Theory]
    [InlineData("ok", 1, "0")]
    [InlineData("notok", 0, "1")]
    public void ConsentDialogStoresTheAnswerAndRequestsAds(string answer, int result, string npa)
    {
        // A pending consent requirement brings the dialog up after the first show at 0.5 seconds
        // but before the second, about 1.5 seconds in; answering closes it.
        var app = new App(prefs: "{\"EEAConsentRequired\":1,\"HasClickedRateMe\":1}").Run("wait 0.5\nshow\nwait 1\nshow\nconsent " + answer + "\nwait 1.5\nshow");
        const string dialog = "May we show you personalised ads?";
        Assert.DoesNotContain(dialog, app.Screens[0]);
        Assert.Contains(dialog, app.Screens[1]);
        Assert.DoesNotContain(dialog, app.Screens[2]);
        var prefs = app.Prefs;
        // Answering clears the requirement, marks consent collected and stores ok as 1 and notok
        // as 0, which becomes npa 0 or 1 on both ad requests.
        Assert.Equal(new[] { 0, 1, result }, new[] { prefs["EEAConsentRequired"], prefs["EEAConsentCollected"], prefs["EEAConsentResult"] });
        Assert.Contains("BannerView.LoadAd npa=" + npa, app.Log);
        Assert.Contains("InterstitialAd.LoadAd npa=" + npa, app.Log);
        Assert.Contains("BannerView.Show", app.Log);
    }

    // The rate panel
    [Fact]
    public void RatePanelShowsOnTheThirdLaunchAndRatingOpensTheStore()
    {
        // The Runs share this instance's persist folder, so LoadCount climbs per launch and the
        // panel waits for the third.
        var app = new App();
        const string panel = "Rate us!";
        Assert.DoesNotContain(panel, app.Run("wait 0.3\nshow").Screens[0]);
        Assert.DoesNotContain(panel, app.Run("wait 0.3\nshow").Screens[0]);
        // rate now closes the panel, opens the store page and sets HasClickedRateMe, after which a
        // fourth launch asks no more.
        app.Run("wait 0.3\nshow\nrate now\nwait 1.5\nshow");
        Assert.Contains(panel, app.Screens[0]);
        Assert.DoesNotContain(panel, app.Screens[1]);
        Assert.Contains("Application.OpenURL http://play.google.com/store/apps/details?id=com.example.app", app.Log);
        Assert.Equal(1, app.Prefs["HasClickedRateMe"]);
        Assert.DoesNotContain(panel, app.Run("wait 0.3\nshow").Screens[0]);
    }

    [Fact]
    public void RateLaterClosesThePanelAndKeepsAsking()
    {
        // A stored LoadCount of 2 makes this launch the third, so the panel is up for rate later
        // to close without opening the store.
        var app = new App(prefs: "{\"LoadCount\":2}").Run("wait 0.3\nrate later\nwait 1.5\nshow");
        Assert.DoesNotContain("Rate us!", app.Screens[0]);
        Assert.DoesNotContain("OpenURL", app.Log);
        Assert.Equal(0, app.Prefs["HasClickedRateMe"]);
    }

    // Play and stop
    [Fact]
    public void PlayDownloadsAndPlaysTheSoundStopsItAndShowsInterstitials()
    {
        // Ten play commands on the top row, BRUH: three spaced ones followed by screens, then
        // seven taps 0.1 seconds apart.
        var app = new App(prefs: ConsentGiven).Run("wait 0.5\nplay 1\nwait 0.5\nshow\nplay 1\nwait 0.2\nshow\nplay 1\nwait 2\nshow\n"
            + string.Concat(Enumerable.Repeat("play 1\nwait 0.1\n", 7)));
        Assert.Equal("[off]", Values(app.Screens[0], "Play")[0]);
        Assert.Equal("[on]", Values(app.Screens[1], "Play")[0]);
        Assert.Equal("[on]", Values(app.Screens[2], "Play")[0]);
        // The ten presses pin six plays, two interstitials shown and three interstitial loads.
        Assert.Equal(6, Regex.Matches(app.Log, "AudioSource.Play bruh.mp3").Count);
        Assert.Equal(2, Regex.Matches(app.Log, "InterstitialAd.Show").Count);
        Assert.Equal(3, Regex.Matches(app.Log, "InterstitialAd.LoadAd").Count);
    }

    // Like and unlike
    [Fact]
    public void LikeAndUnlikeMoveTheCountAndUploadTheCatalogue()
    {
        var app = new App();
        // TWIN reuses the DRUMS id, but only in the bucket; the 6.5 second wait lets that list
        // replace the cached one before row 5, DRUMS, is liked.
        App.Catalogue(app.Bucket, App.Sounds.Append(App.Entry(2024010120400001, "TWIN", "dog.mp3", 2, 0)));
        app.Run("wait 6.5\nlike 5\nwait 3.5\nshow\nlike 5\nwait 3.5\nshow");
        // Liking DRUMS lifts its count from 7 to 8 while TWIN, sharing the id, stays at 0.
        Assert.Equal(new[] { "[on]", "\"8\"", "\"0\"" }, new[] { Values(app.Screens[0], "Like")[4], Values(app.Screens[0], "LikeCount")[4], Values(app.Screens[0], "LikeCount")[5] });
        Assert.Equal(new[] { "[off]", "\"7\"" }, new[] { Values(app.Screens[1], "Like")[4], Values(app.Screens[1], "LikeCount")[4] });
        // The space after the colon differs from Entry's compact output, so this match shows the
        // example rewrote the bucket catalogue; the search starts after the first DRUMS.
        Assert.Contains("\"likeCount\": 7", File.ReadAllText(Path.Combine(app.Bucket, "sfx.json")).Split("DRUMS")[1]);
        // Unliking stores 0 under liked_ plus the id, and each of the two changes uploads the
        // catalogue once.
        Assert.Equal(0, app.Prefs["liked_2024010120400001"]);
        Assert.Equal(2, Regex.Matches(app.Log, "Finished uploading").Count);
    }

    // Share
    [Fact]
    public void ShareDownloadsTheFileAndStartsTheShareIntent()
    {
        // With four-second downloads, sharing row 2, SIREN, needs most of the five-second wait.
        var app = new App().Run("wait 0.5\nshare 2\nwait 5", latency: 4);
        string local = Path.Combine(app.Persist, "blixx", "siren.mp3");
        Assert.Equal("ID3 siren", File.ReadAllText(local));
        Assert.Contains("[Android] new java.io.File(" + local + ")", app.Log);
        Assert.Contains("[Android] currentActivity.startActivity(android.content.Intent)", app.Log);
        // The java.io.File line comes only after the download has finished.
        Assert.True(app.Log.IndexOf("File downloaded.") < app.Log.IndexOf("[Android] new java.io.File("));
    }

    // Add a sound
    [Fact]
    public void AddSoundUploadsItWithANewIdAndShowsIt()
    {
        var app = new App(prefs: ConsentGiven);
        File.WriteAllText(Path.Combine(app.Dir, "bang.mp3"), "ID3 bang");
        // The script uploads an empty form, picks a file through a /document/raw: path, names it,
        // uploads, waits for the upload, then opens the form again.
        app.Run("wait 0.5\nadd\nwait 0.2\nupload\nshow\npick /document/raw:" + app.Dir + "/bang.mp3\nwait 0.2\nname Bäng\nshow\nupload\nwait 0.2\nshow\nwait 8\nshow\nadd\nwait 0.2\nshow");
        // Uploading with neither field filled lights both outlines.
        Assert.Contains("ButtonNameField: (outline lit)", app.Screens[0]);
        Assert.Contains("AudioNameField: (outline lit)", app.Screens[0]);
        Assert.Contains("AudioNameText: \"bang.mp3\"", app.Screens[1]);
        // The sample keeps the typed case; the list entry checked below shows it upper-cased as
        // BÄNG.
        Assert.Contains("SampleName: \"Bäng\"", app.Screens[1]);
        // Without a category command the sample uses category 1, alert.
        Assert.Contains("SampleButton: <alert>", app.Screens[1]);
        Assert.Contains("ProcessText: \"loading...\"", app.Screens[2]);
        Assert.Contains("\"BÄNG\"", Values(app.Screens[3], "Name"));
        Assert.DoesNotContain("UploadButton", app.Screens[3]);
        // Reopening shows the form reset: no file, an empty name and no progress text.
        Assert.Contains("AudioNameText: \"Choose file\"", app.Screens[4]);
        Assert.Contains("ButtonNameText: \"\"", app.Screens[4]);
        Assert.DoesNotContain("ProcessText", app.Screens[4]);
        Assert.Equal("ID3 bang", File.ReadAllText(Path.Combine(app.Bucket, "bang.mp3")));
        // Expected id: today's local date as yyyyMMdd followed by the digits 20100002.
        string id = DateTime.Now.ToString("yyyyMMdd") + "201" + "00002";
        // \s+ spans the spaces and line breaks the example writes between fields; the new sound
        // gets category 1.
        Assert.Matches("\"id\": " + id + ",\\s+\"name\": \"BÄNG\",\\s+\"file\": \"bang.mp3\",\\s+\"category\": 1,", File.ReadAllText(Path.Combine(app.Bucket, "sfx.json")));
    }

    [Fact]
    public void AddSoundThatStorageRefusesShowsTheFailureAndLeavesTheCatalogue()
    {
        var app = new App(prefs: ConsentGiven);
        File.WriteAllText(Path.Combine(app.Dir, "bang.mp3"), "ID3 bang");
        // A folder at the target path makes writing bang.mp3 into the bucket fail.
        Directory.CreateDirectory(Path.Combine(app.Bucket, "bang.mp3"));
        string screen = app.Run("wait 0.5\nadd\nwait 0.2\npick /document/raw:" + app.Dir + "/bang.mp3\nname Bang\nupload\nwait 0.5\nshow\nwait 4").Screens[0];
        Assert.Contains("ProcessText: \"failure!\"", screen);
        Assert.Contains("ResultImage: <error>", screen);
        // A failed upload adds nothing to the catalogue.
        Assert.DoesNotContain("BANG", File.ReadAllText(Path.Combine(app.Bucket, "sfx.json")));
    }

    [Fact]
    public void CategorySetsTheSampleAndAMissingFileLightsOnlyTheAudioOutline()
    {
        // Category 3 shows the meme icon; with a name but no file, only the audio outline lights.
        string screen = new App().Run("wait 0.5\nadd\nwait 0.2\nname x\ncategory 3\nupload\nshow").Screens[0];
        Assert.Contains("SampleButton: <meme>", screen);
        Assert.Contains("AudioNameField: (outline lit)", screen);
        Assert.DoesNotContain("ButtonNameField: (outline lit)", screen);
    }

    // Settings and legal texts
    [Fact]
    public void SettingsShowTheLegalTextsFromStorageAndClose()
    {
        // Two-second storage latency, so each legal text needs the 2.5 second wait; close then
        // removes the text panel.
        var app = new App().Run("wait 0.5\nsettings\nlegal tos\nwait 2.5\nshow\nlegal pplcy\nwait 2.5\nshow\nclose\nwait 1.5\nshow", latency: 2);
        Assert.Contains("Title: \"Terms of Service\"", app.Screens[0]);
        Assert.Contains("LegalText: \"Text of tos.txt\"", app.Screens[0]);
        Assert.Contains("Title: \"Privacy Policy\"", app.Screens[1]);
        Assert.Contains("LegalText: \"Text of privacy_policy.txt\"", app.Screens[1]);
        Assert.DoesNotContain("LegalText", app.Screens[2]);
    }

    // Ads
    [Fact]
    public void AdsAreRequestedByConsentAndTheBannerShownOnceLoaded()
    {
        // Consent collected but refused requests non-personalised ads, npa=1, and the banner shows
        // only after it has loaded.
        string log = new App(prefs: "{\"EEAConsentCollected\":1,\"EEAConsentResult\":0}").Run("wait 1").Log;
        Assert.Contains("InterstitialAd.LoadAd npa=1", log);
        Assert.True(log.IndexOf("BannerView.LoadAd npa=1") < log.IndexOf("BannerView.Show"));
    }
}
