/*
 * Checks the game's services by driving them through the shared GameTest helpers and asserting on
 * UI texts, user prefs and the text returned by Printed. Services are read through their static
 * instance singletons, mostly after Boot. Persistence is checked by calling Relaunch and then Boot
 * or EnterGame again and reading the values back. Network features are pointed at an in-process
 * TestServer on the loopback address, which serves the diffuse config and small image bodies and
 * counts requests it cannot answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TeltaNix.Bridge;
using TeltaNix.Character;
using TeltaNix.Conversation;
using TeltaNix.Currency;
using TeltaNix.GameSave;
using TeltaNix.Localization;
using TeltaNix.Manager;
using TeltaNix.Tips;
using TeltaNix.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : GameTest
{
    /// <summary>
    /// Serves both as the store product id and as the user pref key that a completed purchase or
    /// restore is expected to set.
    /// </summary>
    private const string PRODUCT = "com.minigames.penguin.noads";

    [Fact]
    public void SaveKeepsPrefsProgressAndLoginDaysBetweenRuns()
    {
        Boot();
        // Each GetUserPref call returns a pref whose value field is written in place, so setting
        // value is enough for a later save to see it.
        PlayerDataManager.instance.GetUserPref("COINS").value = 7f;
        PlayerDataManager.instance.SaveProgress("32");
        Relaunch();
        Boot();
        PlayerDataManager data = PlayerDataManager.instance;
        Assert.Equal(7f, data.GetUserPref("COINS").value);
        Assert.Equal("32", data.GetProgress());
        // The first two boots fall on the same day, so the login count is expected to stay at 1.
        Assert.Equal(1, data.logins);
        // Moving the stored last login day back by one makes the next boot see a new day, so
        // logins is expected to reach 2.
        data.GetUserPref("__LAST_LOGIN_DAY__").value--;
        data.SaveData();
        Relaunch();
        Boot();
        Assert.Equal(2, PlayerDataManager.instance.logins);
    }

    /// <summary>
    /// With progress "32" and pref KEY at 1, the expected results are: FREE is unlocked whatever
    /// its threshold; USER_PREF on KEY is unlocked; IAP on a key never bought is locked; LOGINS is
    /// unlocked at 1 and locked at 2, since this is the first login; MAIN_PROGRESS at 3 is locked;
    /// STARS at 5 is unlocked.
    /// </summary>
    [Theory]
    [InlineData(ItemType.FREE, 9, null, false)]
    [InlineData(ItemType.USER_PREF, 0, "KEY", false)]
    [InlineData(ItemType.IAP, 0, "OTHER", true)]
    [InlineData(ItemType.LOGINS, 1, null, false)]
    [InlineData(ItemType.LOGINS, 2, null, true)]
    [InlineData(ItemType.MAIN_PROGRESS, 3, null, true)]
    [InlineData(ItemType.STARS, 5, null, false)]
    public void ItemsUnlockByTheirTypesCondition(ItemType type, int threshold, string key, bool locked)
    {
        Boot();
        PlayerDataManager.instance.SaveProgress("32");
        PlayerDataManager.instance.GetUserPref("KEY").value = 1f;
        Item item = new Item { id = "ITEM", type = type, threshold = threshold, key = key };
        // LoadSave is what computes locked from the item's type, threshold and key against the
        // saved data.
        item.LoadSave();
        Assert.Equal(locked, item.locked);
    }

    [Fact]
    public void PreviewUnlocksACurrencyCharacterAndActivatesIt()
    {
        EnterGame();
        PlayerPreviewController preview = Find<PlayerPreviewController>();
        TipsManager tips = TipsManager.instance;
        preview.OpenPreview();
        Assert.Equal("Classic", preview.titleText.text);
        Assert.Equal("Selected", preview.activateText.text);
        preview.NextPlayer();
        // Run advances time by 0.2 so that the switch to the next character finishes before its
        // title is read.
        Engine.Run(0.2f);
        Assert.Equal("Gold", preview.titleText.text);
        Assert.Equal("100", preview.currencyText1.text);
        preview.ActivateShip();
        // The first Confirm accepts the 100-gem purchase prompt; the "Not enough gems." tip
        // replaces it, and the second Confirm only dismisses that tip.
        tips.Confirm();
        Assert.Equal("Not enough gems.", tips.tipsText.text);
        tips.Confirm();
        PlayerDataManager.instance.GetUserPref("CURRENCY_0").value = 150f;
        preview.ActivateShip();
        tips.Confirm();
        // With 150 gems the purchase takes the price of 100 and leaves 50. The character is then
        // owned but not yet active ("Select") until a second activation.
        Assert.Equal(50f, PlayerDataManager.instance.GetUserPref("CURRENCY_0").value);
        Assert.Equal("Select", preview.activateText.text);
        preview.ActivateShip();
        Assert.Equal("Selected", preview.activateText.text);

        preview.NextPlayer();
        Engine.Run(0.2f);
        // The third character needs 3 login days, so its activate button stays disabled until
        // UnlockAllShip is called.
        Assert.Equal("Play on 3 days to unlock", preview.tipsText.text);
        Assert.False(preview.activateButton.interactable);
        PlayerLibrary.instance.UnlockAllShip();
        Assert.True(preview.activateButton.interactable);
        Relaunch();
        Boot();
        Assert.Equal("GOLD", PlayerLibrary.instance.currentActive.id);
        // Index 2 is the third character, the one with the login condition, and its unlock is
        // expected to survive the restart.
        Assert.False(PlayerLibrary.instance.playerItems[2].locked);
    }

    /// <summary>
    /// The browse order is expected to be Classic, Gold, Veteran and to wrap around at both ends.
    /// Next from Veteran gives Classic and Prev gives Gold, and reopening always starts at the
    /// active character.
    /// </summary>
    [Fact]
    public void PreviewOpensAtTheActiveCharacterAndBrowsesOnFromIt()
    {
        EnterGame();
        PlayerLibrary.instance.ActivatePlayer("VETERAN");
        PlayerPreviewController preview = Find<PlayerPreviewController>();
        preview.OpenPreview();
        Assert.Equal("Veteran", preview.titleText.text);
        preview.NextPlayer();
        Engine.Run(0.2f);
        Assert.Equal("Classic", preview.titleText.text);
        preview.LeavePreview();
        preview.OpenPreview();
        Assert.Equal("Veteran", preview.titleText.text);
        preview.PrevPlayer();
        Engine.Run(0.2f);
        Assert.Equal("Gold", preview.titleText.text);

        Relaunch();
        EnterGame();
        preview = Find<PlayerPreviewController>();
        preview.OpenPreview();
        Assert.Equal("Veteran", preview.titleText.text);
        preview.NextPlayer();
        Engine.Run(0.2f);
        Assert.Equal("Classic", preview.titleText.text);
    }

    [Fact]
    public void StoreAsksBillingWhichAnswersUnpaid()
    {
        Boot();
        StoreManager store = StoreManager.instance;
        // Buy is expected to print the billing call and to leave the mask button active and
        // clickable. The billing side answers unpaid, so the text reads "Purchase failed.".
        Assert.Contains("currentActivity.buy(" + PRODUCT + ")", Printed(() => store.Buy()));
        Assert.True(store.maskButton.gameObject.activeSelf);
        Assert.True(store.maskButton.interactable);
        Assert.Equal("Purchase failed.", store.text.text);
        // Price reports have the form "productId", then a tab, then the price text.
        store.OnPriceLocaleUpdated(PRODUCT + "\t$1.99");
        Assert.Equal("$1.99", store.GetProduct(PRODUCT).price);
        Assert.Contains("currentActivity.pasteBoard(CODE)", Printed(() => store.PasteBoard("CODE")));

        store.GetProduct(PRODUCT).productType = ProductType.CONSUMABLE;
        // For a consumable product, a code 0 report is expected to make the store print a consume
        // call for that product.
        Assert.Contains("currentActivity.consume(" + PRODUCT + ")", Printed(() => store.OnTransactionUpdated("0|" + PRODUCT)));
        Assert.Equal("Purchase failed.", store.text.text);

        // With enableLeaderboard off, Buy prints no billing call and shows the unavailable tip
        // instead.
        DALDANOManager.instance.settings.enableLeaderboard = false;
        Assert.DoesNotContain("buy", Printed(() => store.Buy()));
        Assert.Equal("The service is unavailable.", TipsManager.instance.tipsText.text);
    }

    [Fact]
    public void StartRefusesATypedTransactionReport()
    {
        // Feeds one typed command line to Program.Main through standard input. The expected
        // refusal leaves the product pref at 0.
        Console.SetIn(new StringReader("StoreManager.OnTransactionUpdated 0|" + PRODUCT));
        string printed = Printed(Program.Main);
        Assert.Contains("error: refused: only the billing side reports a transaction", printed);
        Assert.DoesNotContain("Purchase complete.", printed);
        Assert.Equal(0f, PlayerDataManager.instance.GetUserPref(PRODUCT).value);
    }

    /// <summary>
    /// Reports have the form "code|productId". Codes 0 and 2 succeed and save the pref as 1; code 4
    /// succeeds without saving; codes 1, 3 and 5 fail and save nothing.
    /// </summary>
    [Theory]
    [InlineData("0", "Purchase complete.", true, 1f)]
    [InlineData("1", "Purchase failed.", false, 0f)]
    [InlineData("2", "Restore complete.", true, 1f)]
    [InlineData("3", "Restore failed.", false, 0f)]
    [InlineData("4", "Purchase complete.", true, 0f)]
    [InlineData("5", "Purchase failed.", false, 0f)]
    public void TransactionCodesUpdateTheStore(string code, string text, bool success, float saved)
    {
        Boot();
        StoreManager store = StoreManager.instance;
        bool? result = null;
        // Restore shows "Restoring..." and blocks the mask button until a transaction report
        // arrives. The report then sets the text, calls back with the result and makes the button
        // clickable again.
        store.Restore((id, ok) => result = ok);
        Assert.Equal("Restoring...", store.text.text);
        Assert.False(store.maskButton.interactable);
        store.OnTransactionUpdated(code + "|" + PRODUCT);
        Assert.Equal(text, store.text.text);
        Assert.Equal(success, result);
        Assert.True(store.maskButton.interactable);
        Assert.Equal(saved, PlayerDataManager.instance.GetUserPref(PRODUCT).value);
    }

    [Fact]
    public void LikeUsPromptsLikeThenRateWithinThreeDays()
    {
        Boot();
        DALDANOManager manager = DALDANOManager.instance;
        TipsManager tips = TipsManager.instance;
        Assert.True(manager.LikeUs());
        Assert.Equal("Do you like this game?", tips.tipsText.text);
        Assert.Contains("currentActivity.requestRate()", Printed(tips.Confirm));
        // On the same day as the first prompt, LikeUs is expected to decline to prompt again.
        Assert.False(manager.LikeUs());

        // Dates are written with ToShortDateString, so they use the current culture's short date
        // format. A like date 4 days back is expected to be outside the rate window, while 2 days
        // back counts as day 3 and gets the rate prompt.
        PlayerPrefs.SetString("__diffusex__like__date__", DateTime.Now.AddDays(-4).ToShortDateString());
        Assert.False(manager.LikeUs());
        PlayerPrefs.SetString("__diffusex__like__date__", DateTime.Now.AddDays(-2).ToShortDateString());
        Assert.True(manager.LikeUs());
        Assert.Equal("Day 3: would you rate the game?", tips.tipsText.text);
        tips.Cancel();
        Assert.False(manager.LikeUs());
        // After a cancel, a rate date from the day before allows one more prompt. Once that prompt
        // is confirmed, the same date no longer does.
        PlayerPrefs.SetString("__diffusex__rate__date__", DateTime.Now.AddDays(-1).ToShortDateString());
        Assert.True(manager.LikeUs());
        Assert.Contains("currentActivity.requestRate()", Printed(tips.Confirm));
        PlayerPrefs.SetString("__diffusex__rate__date__", DateTime.Now.AddDays(-1).ToShortDateString());
        Assert.False(manager.LikeUs());
    }

    [Fact]
    public void DiffuseAppsAreFetchedCachedAndOpenedInTurn()
    {
        using (TestServer server = new TestServer())
        {
            // DIFFUSE_HOST points the diffuse fetch at the test server before Boot starts it.
            Environment.SetEnvironmentVariable("DIFFUSE_HOST", server.url);
            Boot();
            string cache = Application.persistentDataPath;
            // Polls until the second app's icon and image are in the cache, with 2f as the limit.
            // The config is expected to be cached alongside them as prime.json.
            Until(() => File.Exists(Path.Combine(cache, "icon2.png")) && File.Exists(Path.Combine(cache, "image2.png")), 2f);
            Assert.True(File.Exists(Path.Combine(cache, "prime.json")));
            Sprite icon = null, image = null;
            DALDANOManager.instance.LoadDiffuseThumb(sprite => icon = sprite);
            // Width 11 is the value TestServer writes into icon bodies, which shows the sprite
            // came from the served file.
            Assert.Equal(11, icon.texture.width);
            // OpenDiffuse is expected to go through the apps in turn and wrap, giving app1, app2
            // and then app1 again.
            Assert.Contains("OpenURL market://app1", Printed(DALDANOManager.instance.OpenDiffuse));
            DALDANOManager.instance.LoadDiffuseImage(sprite => image = sprite);
            Assert.Equal(22, image.texture.height);
            Assert.Contains("OpenURL market://app2", Printed(DALDANOManager.instance.OpenDiffuse));
            Assert.Contains("OpenURL market://app1", Printed(DALDANOManager.instance.OpenDiffuse));
        }
    }

    [Fact]
    public void RequestIsTriedAgainBeforeItFails()
    {
        using (TestServer server = new TestServer())
        {
            Boot();
            bool? result = null;
            WWWManager.instance.RequestText(server.url + "missing", (ok, body) => result = ok);
            Engine.Run(1f);
            Assert.False(result);
            // Every request to "missing" gets a 404 and counts one miss, so 3 misses show that the
            // request was sent three times before the callback got false.
            Assert.Equal(3, server.misses);
        }
    }

    [Fact]
    public void ConversationShowsEachSayingThenEnds()
    {
        Boot();
        // Scene 2 is built in code with the conversation manager, its canvas, a skip button and
        // three saying slots. Engine.Step after LoadScene lets the scene come up before instance
        // is read.
        Engine.RegisterScene(2, "Talk", () =>
        {
            ConversationManager talk = Program.Make("Conversation").AddComponent<ConversationManager>();
            Program.Make("Canvas", talk.gameObject).AddComponent<Canvas>();
            talk.skipButton = Program.Make("Skip", talk.gameObject);
            talk.left = SayingAt("Left", talk.gameObject);
            talk.center = SayingAt("Center", talk.gameObject);
            talk.right = SayingAt("Right", talk.gameObject);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Engine.Step();
        ConversationManager manager = ConversationManager.instance;
        Conversation conversation = new Conversation { key = "TALK", delay = 0.1f, sayings = new[]
        {
            new Saying { portraitPosition = Saying.PortraitPosition.LEFT, content = "Hello" },
            new Saying { portraitPosition = Saying.PortraitPosition.RIGHT, content = "Hi" },
        } };
        int ended = 0;
        manager.BeginConversation(conversation, () => ended++);
        Engine.Run(0.2f);
        Assert.True(manager.GetComponentInChildren<Canvas>().enabled);
        // The skip button is expected to stay hidden the first time a conversation is shown and to
        // appear on later runs of it.
        Assert.False(manager.skipButton.activeSelf);
        Assert.Equal("Hello", manager.left.contentText.text);
        // Each close moves on to the next saying. Closing the last one calls the end callback once
        // and disables the canvas.
        manager.OnConversationClosed();
        Assert.Equal("Hi", manager.right.contentText.text);
        manager.OnConversationClosed();
        Assert.Equal(1, ended);
        Assert.False(manager.GetComponentInChildren<Canvas>().enabled);

        manager.BeginConversation(conversation, () => ended++);
        Engine.Run(0.2f);
        Assert.True(manager.skipButton.activeSelf);
        // Skipping ends the conversation at once through the same callback and hides the saying
        // slots.
        manager.SkipConversation();
        Assert.Equal(2, ended);
        Assert.False(manager.left.gameObject.activeSelf);
    }

    /// <summary>
    /// Builds a saying slot as a child of parent, with the Image and Text components that the
    /// manager writes into.
    /// </summary>
    private static SayingController SayingAt(string name, GameObject parent)
    {
        SayingController saying = Program.Make(name, parent).AddComponent<SayingController>();
        saying.portrait = saying.gameObject.AddComponent<Image>();
        saying.contentText = saying.gameObject.AddComponent<Text>();
        return saying;
    }

    [Fact]
    public void TipsShowTheCancelButtonOnlyWhenAskedAndCallBack()
    {
        Boot();
        TipsManager tips = TipsManager.instance;
        bool? answer = null;
        // The cancel button is shown only when showCancelButton is set. Cancel calls back with
        // false and closes the dialog; Confirm calls back with true.
        tips.ShowTips(new TipsConfig { tips = "Sure?", confirm = "Yes", cancel = "No", showCancelButton = true }, ok => answer = ok);
        Assert.True(tips.dialog.activeSelf);
        Assert.True(tips.cancelButton.gameObject.activeSelf);
        Assert.Equal("No", tips.cancelText.text);
        tips.Cancel();
        Assert.False(answer);
        Assert.False(tips.dialog.activeSelf);
        tips.ShowTips(new TipsConfig { tips = "Done", confirm = "OK" }, ok => answer = ok);
        Assert.False(tips.cancelButton.gameObject.activeSelf);
        tips.Confirm();
        Assert.True(answer);
    }

    [Fact]
    public void CurrencyIsConsumedOnlyWhenEnoughAndTextsComeFromTheFile()
    {
        Boot();
        PlayerDataManager.instance.GetUserPref("CURRENCY_1").value = 40f;
        // A consume larger than the balance is expected to fail and change nothing. Taking 30 of
        // 40 leaves 10, which is still there after the restart.
        Assert.False(CurrencyManager.instance.Consume(50, 1));
        Assert.True(CurrencyManager.instance.Consume(30, 1));
        Relaunch();
        Boot();
        Assert.Equal(10f, PlayerDataManager.instance.GetUserPref("CURRENCY_1").value);
        Assert.Equal("Level {0}", LocalizationManager.instance.GetLocalizedValue("MINI_GAME_GAME_LEVEL"));
        // A key missing from the localization file is expected to come back unchanged.
        Assert.Equal("NO_SUCH_KEY", LocalizationManager.instance.GetLocalizedValue("NO_SUCH_KEY"));
    }

    /// <summary>Serves the diffuse config and its images on 127.0.0.1; anything else is not found.</summary>
    private sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Base address with a trailing slash; both the config's image links and the listener
        /// prefix are built from it.
        /// </summary>
        public readonly string url;
        /// <summary>
        /// Incremented on the serving thread with Interlocked and read by the test after the
        /// request has had time to finish.
        /// </summary>
        public int misses;
        private readonly HttpListener listener = new HttpListener();

        public TestServer()
        {
            // Binding to port 0 lets the OS pick a free loopback port, which is read back and
            // freed before HttpListener takes it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the process alive once the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            // Builds the config JSON with two apps, 1 and 2, whose icon and image links point back
            // at this server.
            string config = "{\"apps\":[" + string.Join(",", new[] { 1, 2 }.Select(i => string.Format(
                "{{\"name\":\"App{0}\",\"icon_url\":\"{1}icon{0}.png\",\"image_url\":\"{1}image{0}.png\",\"market_url\":\"market://app{0}\"}}", i, url))) + "]}";
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and either exception ends
                // the loop.
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                string path = context.Request.Url.AbsolutePath;
                // Routes "/android/prime.json" to the config and any ".png" to a 11 by 12 body for
                // paths containing "icon" or a 21 by 22 body otherwise. Every other path gets
                // null.
                byte[] body = path == "/android/prime.json" ? System.Text.Encoding.UTF8.GetBytes(config)
                    : path.EndsWith(".png") ? Png(path.Contains("icon") ? 11 : 21, path.Contains("icon") ? 12 : 22) : null;
                if (body == null) Interlocked.Increment(ref misses);
                context.Response.StatusCode = body == null ? 404 : 200;
                // A 404 is sent with an empty body, since nothing can be written from null.
                context.Response.OutputStream.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
                context.Response.Close();
            }
        }

        private static byte[] Png(int width, int height)
        {
            // Copies a fixed 16-byte prefix into a 33-byte buffer and puts the width at index 19
            // and the height at index 23. The cast keeps only the low byte, so sizes above 255
            // wrap.
            byte[] png = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
            png[19] = (byte) width;
            png[23] = (byte) height;
            return png;
        }

        public void Dispose()
        {
            // Closing the listener stops IsListening and makes the pending GetContext throw, which
            // ends Serve.
            listener.Close();
        }
    }
}
