/*
 * Tests the game end to end. Each test starts the game through Game.Start with a new temporary
 * data folder. It then drives the game with the player's commands (clicks, taps, drags, pinches,
 * keys and waits) and checks the scene objects, texts, texture pixels and files left behind. A
 * restart passes the same Data folder back to Start, so saves, the sound choice and unlocks can be
 * checked afterwards. Record and SaveHistoricalObject seed saves without playing. The tests share
 * static state such as Data and environment variables, so the assembly runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using EngineStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DigitalColoring.Tests.Game;

namespace DigitalColoring.Tests
{
    /// <summary>One test a job of JOBS.md, each through the start and the player's commands.</summary>
    public class JobTests
    {
        /// <summary>
        /// Red is what the tests expect where colour 1 was filled in garden_1, and Yellow where
        /// colour 3 was filled at the centre of garden_3.
        /// </summary>
        internal static readonly Color32 Red = new Color32(230, 57, 70, 255), Blue = new Color32(69, 123, 157, 255), Yellow = new Color32(241, 196, 15, 255);
        /// <summary>
        /// Each of garden_1's four parts adds 25% to this text.
        /// </summary>
        internal const string Progress = Hud + "/img_ColoringProgressBg/text_ColoringProgress";
        internal const string Prompts = Hud + "/btn_FindPart/img_NumberOfPromptsBg/text_NumberOfPrompts";
        /// <summary>
        /// Unfilled parts of the selected colour: 2 right after colour 1 of garden_1 is chosen, and
        /// 0 once both are filled.
        /// </summary>
        internal const string Remaining = Hud + "/img_RemainingPartBg/text_RemaingPart";

        /// <summary>
        /// The home screen's vertical list, with one child row per album: Garden first, Sea second.
        /// </summary>
        internal static Transform Rows => Get<ScrollRect>(Home + "/panel_Main/scroll_AlbumParent").content;

        /// <summary>
        /// JSON of a save record for SaveHistoricalObject, always in the Garden album with 3
        /// prompts left; doubled braces give literal ones. Record("garden_1", "50%", new[] { 1, 2
        /// }, t) lists parts 1 and 2 as filled. StorageTime uses DateTime's culture-dependent
        /// ToString.
        /// </summary>
        internal static string Record(string picture, string progress, int[] parts, DateTime saved) =>
            $"{{\"AlbumName\":\"Garden\",\"TextureInfoName\":\"{picture}\",\"TextureInfoFolderName\":\"garden\",\"ColoringProgress\":\"{progress}\"," +
            $"\"NumberOfPrompts\":3,\"StorageTime\":\"{saved}\",\"List_HistoricalColoring\":[{string.Join(",", parts)}]}}";

        /// <summary>
        /// The four channels are compared as one tuple, so a failure shows all of them.
        /// </summary>
        internal static void AssertColor(Color32 expected, Color32 actual) =>
            Assert.Equal((expected.r, expected.g, expected.b, expected.a), (actual.r, actual.g, actual.b, actual.a));

        /// <summary>Fills the three parts of garden_3 and lets the completion run its course.</summary>
        internal static void FinishGarden3()
        {
            Play("garden_3");
            Fill(3, 512, 512);
            Fill(1, 200, 200);
            // No colour click is needed: colour 1 stays selected after its first part, and this
            // tap fills its other part, which finishes the picture.
            Tap(824, 824);
            // Long enough for the completion effect to end and the completion screen to open.
            Do("wait 3.5");
        }

        [Fact]
        public void Start_ShowsTheHomeScreenPlaysMusicAndStartsAnalytics()
        {
            // The analytics stub prints the channel in quotes, so an empty channel shows as a pair
            // of empty quotes.
            Assert.Contains("channel \"\"", Printed(false, () => Start()));
            // An alpha of 1 on the home panel's CanvasGroup means the home screen shows.
            Assert.Equal(1, Get<CanvasGroup>(Home).alpha);
            Assert.False(Get(Hud).activeSelf);
            var music = Get<AudioSource>("AudioSourceGameObject");
            Assert.Equal("AudioClip/audioClip_Background", music.clip.name);
            Assert.True(music.loop && music.isPlaying);
            Assert.Equal(1, music.volume);
        }

        [Fact]
        public void Albums_ShowTheBundledRowsAndMergeTheServers()
        {
            Start();
            Assert.Equal(new[] { "Garden_on", "Sea_on" }, new[] { 0, 1 }.Select(i => Rows.GetChild(i).Find("img_AlbumName").GetComponent<Image>().sprite.name));
            Assert.True(Item("garden_2").transform.Find("LockButton").gameObject.activeSelf);
            Assert.False(Item("garden_1").transform.Find("LockButton").gameObject.activeSelf);
            Assert.True(Item("garden_3").transform.Find("img_NewIcon").gameObject.activeSelf);
            Assert.False(Item("garden_1").transform.Find("img_NewIcon").gameObject.activeSelf);
            // Item only finds items active in the hierarchy, so garden_5, further along the row,
            // is not found until the row scrolls.
            Assert.Null(Item("garden_5"));
            // The restart below reads these records from the same data folder.
            GlobalControl.Instance.SaveHistoricalObject("garden_1", Record("garden_1", "50%", new[] { 1, 2 }, DateTime.Now));
            GlobalControl.Instance.SaveHistoricalObject("garden_3", Record("garden_3", "100%", new[] { 1, 2, 3 }, DateTime.Now));

            // WWW_ROOT now points at the stub content server, whose albums are merged with the
            // bundled ones.
            Start(server: true, data: Data);
            Transform progress = Item("garden_1").transform.Find("img_ColoringProgressBg");
            Assert.True(progress.gameObject.activeSelf);
            Assert.Equal("50%", progress.Find("text_ColoringProgress").GetComponent<Text>().text);
            Assert.Equal(0.5f, progress.Find("img_ColoringProgress").GetComponent<Image>().fillAmount, 3);
            Assert.True(Item("garden_3").transform.Find("img_ColoringProgressBg/img_Completed").gameObject.activeSelf);
            // garden_6 comes only from the server and is appended to Garden.
            Assert.Equal("garden_6", GlobalControl.Instance.GetAlbumDict()["Garden"].List_TextureInfoName.Last());
            // sea_1's line draft texture is named by the URL it was loaded from, so its host shows
            // that it came from the server.
            Assert.Equal("coloring-assets.example", new Uri(Item("sea_1").transform.Find("rawImg_LineDraft").GetComponent<RawImage>().texture.name).Host);
        }

        [Fact]
        public void Scrolling_SwapsPooledItemsAndHandsVerticalDragsToTheList()
        {
            Start();
            GameObject row = Rows.GetChild(0).Find("scroll_Children").gameObject;
            // Drags the row 1080 pixels left; pooled items are reused, so garden_3 leaves the
            // screen and garden_5 appears.
            Do($"drag {row.id} 540 1180 -1080 0");
            Assert.Null(Item("garden_3"));
            Assert.NotNull(Item("garden_5"));

            ScrollRect list = Get<ScrollRect>(Home + "/panel_Main/scroll_AlbumParent");
            float top = list.content.position.y;
            // A mostly vertical drag on the row moves the outer list by 200 and leaves the row at
            // its right end (1), where the first drag put it.
            Do($"drag {row.id} 540 1180 10 200");
            Assert.Equal(top + 200, list.content.position.y, 1);
            Assert.Equal(1, row.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
        }

        [Fact]
        public void AlbumPage_OpensOnItsAlbumSlidesFlipsAndGoesBack()
        {
            Start(server: true);
            Click(Rows.GetChild(1).Find("btn_GotoPanelAll").gameObject);
            Assert.False(Get(Home + "/panel_Main").activeSelf);
            var pages = Get<VHScrollRect>(Home + "/panel_All/scroll_AlbumParent");
            Transform buttons = Get<ScrollRect>(Home + "/panel_All/btn_Scroll").content;
            string SpriteOf(int i) => buttons.GetChild(i).GetComponent<Image>().sprite.name;
            // Sea's row opens the page at 1, the second of two, and the current page's button uses
            // its _on sprite.
            Assert.Equal(1, pages.horizontalNormalizedPosition, 3);
            Assert.Equal(("Garden_off", "Sea_on"), (SpriteOf(0), SpriteOf(1)));
            Assert.Equal(2, pages.content.GetChild(1).gameObject.GetComponentsBelow<RawImage>().Count(r => r.gameObject.name == "rawImg_LineDraft" && r.texture != null));

            // Garden's button slides the pages to 0 within a second.
            Click(buttons.GetChild(0).gameObject);
            Do("wait 1");
            Assert.Equal(0, pages.horizontalNormalizedPosition, 3);
            Assert.Equal(("Garden_on", "Sea_off"), (SpriteOf(0), SpriteOf(1)));

            // A 300-pixel left drag on the first page snaps to the next page.
            Do($"drag {pages.content.GetChild(0).gameObject.id} 800 900 -300 0", "wait 1");
            Assert.Equal(1, pages.CurrentPage);
            Assert.Equal(1, pages.horizontalNormalizedPosition, 3);

            Click(Home + "/panel_All/btn_GoBack");
            Assert.True(Get(Home + "/panel_Main").activeSelf);
            Assert.False(Get(Home + "/panel_All").activeSelf);
        }

        [Fact]
        public void Sound_ButtonMutesTheMusicAndTheChoiceSurvivesARestart()
        {
            Start();
            Click(Home + "/btn_Audio");
            Assert.Equal(0, Get<AudioSource>("AudioSourceGameObject").volume);
            Assert.Equal("btn_Audio_off", Get<Image>(Home + "/btn_Audio").sprite.name);

            // A restart with the same data keeps the muted state.
            Start(data: Data);
            Assert.Equal(0, Get<AudioSource>("AudioSourceGameObject").volume);
            Assert.Equal("btn_Audio_off", Get<Image>(Home + "/btn_Audio").sprite.name);
            Click(Home + "/btn_Audio");
            Assert.Equal(1, Get<AudioSource>("AudioSourceGameObject").volume);
            Assert.Equal("btn_Audio_on", Get<Image>(Home + "/btn_Audio").sprite.name);
        }

        [Fact]
        public void Play_ShowsLoadingThenTheBoardNumbersColoursAndHelp()
        {
            Start();
            // The handler is invoked directly and the loading item is checked before any wait;
            // after half a second it is gone.
            Item("garden_1").GetComponent<Button>().onClick.Invoke();
            Assert.True(Get("GamePanelCanvas/item_Loading").activeSelf);
            Do("wait 0.5");
            Assert.False(Get("GamePanelCanvas/item_Loading").activeSelf);
            Assert.Equal("Album/garden/LineDraft/garden_1", Get<RawImage>(Board + "/rawImg_LineDraft").texture.name);
            // garden_1 has four numbered parts and three colours.
            Assert.Equal(4, Get(Board + "/container_text_Digital").GetComponentsBelow<Text>().Count(t => t.gameObject.activeInHierarchy));
            Transform colours = Get<ScrollRect>(Hud + "/scroll_ColorBtn").content;
            Assert.Equal(new[] { "1", "2", "3" }, Enumerable.Range(0, colours.childCount).Select(i => colours.GetChild(i).Find("text_ColorId").GetComponent<Text>().text));
            Assert.Equal(("0%", "3"), (Text(Progress), Text(Prompts)));
            Assert.True(Get(Hud + "/panel_Help").activeSelf);

            Click(Hud + "/panel_Help/btn_Close");
            Click(Hud + "/btn_GoBack");
            // garden_4's line draft is a mesh from the vector graphics package instead of the raw
            // image.
            Play("garden_4");
            Assert.True(Get(Board + "/meshFilter_LineDraft").activeSelf);
            Assert.NotEmpty(Get<MeshFilter>(Board + "/meshFilter_LineDraft").mesh.triangles);
            Assert.False(Get(Board + "/rawImg_LineDraft").activeSelf);
        }

        [Fact]
        public void Colouring_FillsOnlyATappedPartOfTheSelectedColour()
        {
            Start();
            Play("garden_1");
            // A tap with no colour selected fills nothing.
            Tap(256, 768);
            Assert.Equal("0%", Text(Progress));

            Click(ColorButton(1));
            Assert.Equal(1.3f, ColorButton(1).transform.localScale.x, 3);
            Assert.Equal("2", Text(Remaining));
            // Parts of the selected colour show grey on the prompt texture.
            AssertColor(new Color32(100, 100, 100, 255), Pixel(Get<RawImage>(Board + "/rawImg_Prompt").texture, 256, 768));
            // Texel (256, 256) belongs to another colour, and a drag is not a tap, so neither
            // fills.
            Tap(256, 256);
            Do($"drag {Id(Board)} {28 + 256} {448 + 768} 30 0");
            Assert.Equal(("0%", "2"), (Text(Progress), Text(Remaining)));

            Tap(256, 768);
            Assert.Equal(("25%", "1"), (Text(Progress), Text(Remaining)));
            AssertColor(Red, Pixel(Get<RawImage>(Board + "/rawImg_Coloring").texture, 256, 768));
            Tap(768, 768);
            Assert.Equal(("50%", "0"), (Text(Progress), Text(Remaining)));
            // Once both parts of colour 1 are filled, its button leaves the list.
            Assert.Null(ColorButton(1));
        }

        [Fact]
        public void PanAndZoom_KeepTheBoardCoveringItsMask()
        {
            Start();
            Play("garden_1");
            var board = Get<RectTransform>(Board);
            // A pinch of 400 at the screen centre zooms the board to 5.
            Do($"pinch {Id(Board)} 540 960 400");
            Assert.Equal(5, board.localScale.x, 2);
            // The farthest the board may pan at this scale is half the width the 1024-pixel board
            // gains: 1024 × (5 − 1) / 2 = 2048.
            float bound = 1024 * (board.localScale.x - 1) / 2;
            Do($"drag {Id(Board)} 540 960 300 0");
            Assert.Equal(300, board.anchoredPosition.x, 1);
            // A 5000-pixel drag is clamped to that bound.
            Do($"drag {Id(Board)} 540 960 5000 0");
            Assert.Equal(bound, board.anchoredPosition.x, 1);

            // Three pinches of −190 reach the scale floor of 1, where the board is recentred.
            Do($"pinch {Id(Board)} 540 960 -190", $"pinch {Id(Board)} 540 960 -190", $"pinch {Id(Board)} 540 960 -190");
            Assert.Equal((1f, Vector2.zero), (board.localScale.x, board.anchoredPosition));
            // The zoom is capped at 15.
            Do($"pinch {Id(Board)} 540 960 10000");
            Assert.Equal(15, board.localScale.x);
        }

        [Fact]
        public void Hint_SpendsAPromptAndZoomsOntoTheLastUnfilledPartOfTheColour()
        {
            Start();
            Play("garden_1");
            // With no colour selected, a hint does nothing and costs no prompt.
            Click(Hud + "/btn_FindPart");
            Assert.Equal("3", Text(Prompts));

            Click(ColorButton(1));
            Click(Hud + "/btn_FindPart");
            Do("wait 1");
            Assert.Equal("2", Text(Prompts));
            var board = Get<RectTransform>(Board);
            Assert.Equal(15, board.localScale.x);
            // Texel (768, 768) is 256 pixels right and up of the board's centre in local space. It
            // lands at the screen centre (540, 960), so the hint chose that part of colour 1 over
            // the one at (256, 768).
            Vector3 partCentre = board.TransformPoint(new Vector3(768 - 512, 768 - 512, 0));
            Assert.Equal((540f, 960f), (MathF.Round(partCentre.x), MathF.Round(partCentre.y)));

            // Two more hints spend the last prompts; with none left, a hint changes nothing.
            Do($"click {Id(Hud + "/btn_FindPart")}", "wait 1", $"click {Id(Hud + "/btn_FindPart")}", "wait 1");
            Assert.Equal("0", Text(Prompts));
            Click(Hud + "/btn_FindPart");
            Assert.Equal("0", Text(Prompts));
        }

        [Fact]
        public void LeaveAndSave_WritesTheRecordAndAHalfSizePictureAndShowsProgressAtHome()
        {
            Start();
            Play("garden_3");
            // Leaving with Escape before any fill writes no save.
            Do("key Escape");
            Assert.False(Directory.Exists(Path.Combine(Data, "Historical")));

            Play("garden_1");
            Fill(1, 256, 768);
            Click(Hud + "/btn_GoBack");
            Assert.Equal(1, Get<CanvasGroup>(Home).alpha);
            Assert.Contains("\"25%\"", File.ReadAllText(Directory.GetFiles(Path.Combine(Data, "Historical", "Json")).Single()));
            Texture2D half = Png(Directory.GetFiles(Path.Combine(Data, "Historical", "Picture")).Single());
            // The saved picture is half the 1024 board size, so texel (256, 768) lands on (128,
            // 384).
            Assert.Equal((512, 512), (half.width, half.height));
            AssertColor(Red, Pixel(half, 128, 384));
            Assert.Equal("25%", Item("garden_1").transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>().text);

            Play("garden_4");
            Fill(2, 700, 690);
            // Quitting from the game screen also saves, giving garden_4 a second record.
            Do("quit");
            Assert.True(Player.Quitted);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Data, "Historical", "Json")).Length);
        }

        [Fact]
        public void Resume_StartsWithTheSavedPartsPromptsAndProgress()
        {
            Start();
            Play("garden_1");
            Fill(1, 256, 768);
            // The hint spends one prompt, so 2 are saved.
            Click(Hud + "/btn_FindPart");
            Do("wait 1");
            Click(Hud + "/btn_GoBack");

            Start(data: Data);
            Play("garden_1");
            Assert.Equal(("25%", "2"), (Text(Progress), Text(Prompts)));
            AssertColor(Red, Pixel(Get<RawImage>(Board + "/rawImg_Coloring").texture, 256, 768));
            // The filled part's number is hidden, leaving three of four.
            Assert.Equal(3, Get(Board + "/container_text_Digital").GetComponentsBelow<Text>().Count(t => t.gameObject.activeInHierarchy));
        }

        [Fact]
        public void Finish_PlaysTheEffectSavesAndOpensTheCompletionScreen()
        {
            Start();
            Play("garden_3");
            Fill(3, 512, 512);
            Fill(1, 200, 200);
            // The hint zooms onto colour 1's last part, so the tap at the screen centre fills it
            // and finishes the picture.
            Click(Hud + "/btn_FindPart");
            Do("wait 1", $"tap {Id(Board)} 540 960", "wait 1");
            // Finishing resets the board to scale 1 and position zero.
            Assert.Equal((1f, Vector2.zero), (Get(Board).transform.localScale.x, Get<RectTransform>(Board).anchoredPosition));
            Assert.True(Get<ParticleSystem>("Canvas/GamePanel(Clone)/effects_Completed/ effects").isPlaying);
            Assert.True(Get("Canvas/GamePanel(Clone)/effects_Completed").activeSelf);

            // After three more seconds the effect is hidden, the completion screen shows and the
            // record reads 100%.
            Do("wait 3");
            Assert.False(Get("Canvas/GamePanel(Clone)/effects_Completed").activeSelf);
            Assert.Equal(1, Get<CanvasGroup>(Completed).alpha);
            AssertColor(Yellow, Pixel(Get<RawImage>(Completed + "/Picture/rawImg_Coloring").texture, 512, 512));
            Assert.Contains("\"100%\"", File.ReadAllText(Directory.GetFiles(Path.Combine(Data, "Historical", "Json")).Single()));
        }

        [Fact]
        public void CompletionScreen_SavesSharesOpensTheNextPictureAndReopensFromHome()
        {
            Start();
            // garden_1 gets a partial record before garden_3 is finished.
            GlobalControl.Instance.SaveHistoricalObject("garden_1", Record("garden_1", "25%", new[] { 1 }, DateTime.Now));
            FinishGarden3();
            Click(Completed + "/btn_SaveAsPicture");
            Assert.Equal("保存成功！", Text(Completed + "/text_Message"));
            // The saved picture goes to the data folder's root, 900 pixels wide, with the yellow
            // centre part at (450, 450).
            Texture2D saved = Png(Directory.GetFiles(Data, "*.png").Single());
            Assert.Equal(900, saved.width);
            AssertColor(Yellow, Pixel(saved, 450, 450));
            Click(Completed + "/btn_Share");
            AssertColor(Yellow, Pixel(Png(Path.Combine(Data, "shareImage.png")), 450, 450));

            Click(Completed + "/btn_NextPicture");
            Do("wait 0.5");
            Assert.Equal(1, Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha);
            // The next picture is expected to be garden_4 or garden_5, not garden_1 with its
            // record, the locked garden_2 or the finished garden_3.
            Assert.Contains(GlobalControl.Instance.GetSelectedTextureInfo().Name, new[] { "garden_4", "garden_5" });
            Do("key Escape", "wait 0.5");
            // From home, a finished picture opens the completion screen, and Escape there returns
            // to home.
            Click(Item("garden_3"));
            Assert.Equal(1, Get<CanvasGroup>(Completed).alpha);
            Do("key Escape");
            Assert.Equal((0f, 1f), (Get<CanvasGroup>(Completed).alpha, Get<CanvasGroup>(Home).alpha));
        }

        [Fact]
        public void MyWorks_ListsSavesNewestFirstAndContinuesOne()
        {
            Start();
            // Dated a day back, so garden_1's save below is newer.
            GlobalControl.Instance.SaveHistoricalObject("garden_5", Record("garden_5", "100%", new[] { 1, 2, 3 }, DateTime.Now.AddDays(-1)));
            Play("garden_1");
            Fill(1, 256, 768);
            Click(Hud + "/btn_GoBack");

            Start(data: Data);
            Click(Home + "/panel_Main/btn_Container/btn_HistoricalAlbum");
            Do("wait 0.5");
            const string grid = Home + "/panel_Main/scroll_HistoricalAlbum";
            Vector3 newest = Item("garden_1", grid).transform.position, older = Item("garden_5", grid).transform.position;
            // Newest first: garden_1 at x 280, and garden_5 520 to its right on the same row.
            Assert.Equal((280f, 520f), (newest.x, older.x - newest.x));
            Assert.Equal(newest.y, older.y);
            Assert.Equal("25%", Item("garden_1", grid).transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>().text);

            Click(Item("garden_1", grid));
            Do("wait 0.5");
            const string selected = Home + "/panel_Main/panel_SelectedHistorical";
            Assert.True(Get(selected).activeSelf);
            Assert.Equal("Album/garden/LineDraft/garden_1", Get<RawImage>(selected + "/Picture/rawImg_LineDarft").texture.name);
            Assert.NotNull(Get<RawImage>(selected + "/Picture/rwaImg_Coloring").texture);
            Assert.False(Get(selected + "/btn_Share").activeSelf);
            // Continuing prints nothing to standard error and opens the game with the saved
            // progress and no loading item.
            Assert.Empty(Printed(true, () => { Click(selected + "/btn_Continue"); Do("wait 0.5"); }));
            Assert.Equal("25%", Text(Progress));
            Assert.False(Get("GamePanelCanvas/item_Loading").activeSelf);
            AssertColor(Red, Pixel(Get<RawImage>(Board + "/rawImg_Coloring").texture, 256, 768));

            Click(Hud + "/btn_GoBack");
            Click(Home + "/panel_Main/btn_Container/btn_Album");
            Assert.False(Get(grid).activeSelf);
            Assert.Equal("btn_Album_on", Get<Image>(Home + "/panel_Main/btn_Container/btn_Album").sprite.name);
        }

        [Fact]
        public void LockedPicture_AsksForAVideoAndOnlyTheRewardUnlocksIt()
        {
            Start();
            WatchVideoPopup popup = GlobalControl.Instance.GetWatchVideoPopup();
            // A locked picture opens the video popup with its line draft and the show animation.
            Click(Item("garden_2"));
            Assert.True(popup.isShowing);
            Assert.Equal("WatchVedioPopup_show", Get<Animator>("WatchVideoPopup").state);
            Assert.Equal("Album/garden/LineDraft/garden_2", popup.image.texture.name);
            Click("WatchVideoPopup/btn_Close");
            Assert.Equal((false, "WatchVedioPopup_hide"), (popup.isShowing, Get<Animator>("WatchVideoPopup").state));
            Click(Item("garden_2"));
            // Escape closes the popup without quitting.
            Do("key Escape");
            Assert.False(popup.isShowing);
            Assert.False(Player.Quitted);

            Click(Item("garden_2"));
            // Watching keeps the popup open and unlocks nothing until the reward arrives through
            // UnlockItem, which closes the popup, records the unlock and opens the picture.
            Click("WatchVideoPopup/btn_Watch");
            Assert.True(popup.isShowing);
            Assert.Empty(GlobalControl.UnlockedImages);
            GlobalControl.Instance.UnlockItem();
            Do("wait 0.5");
            Assert.False(popup.isShowing);
            Assert.Equal(new[] { "garden_2" }, GlobalControl.UnlockedImages);
            Assert.Equal("Album/garden/LineDraft/garden_2", Get<RawImage>(Board + "/rawImg_LineDraft").texture.name);

            Start(data: Data);
            Assert.False(Item("garden_2").transform.Find("LockButton").gameObject.activeSelf);
        }

        [Fact]
        public void Help_PagesOneAtATimeClosesAndShowsFromTheFirstPage()
        {
            Start();
            Click(Item("garden_1"));
            Do("wait 0.5");
            var help = Get<HelpScroll>(Hud + "/panel_Help/scroll_Help");
            // A 300-pixel left drag turns to page 1, and a 100-pixel one snaps back to that page.
            Do($"drag {help.gameObject.id} 900 960 -300 0", "wait 1");
            Assert.Equal((1, 0.5f), (help.CurrentPage, MathF.Round(help.horizontalNormalizedPosition, 3)));
            Do($"drag {help.gameObject.id} 900 960 -100 0", "wait 1");
            Assert.Equal((1, 0.5f), (help.CurrentPage, MathF.Round(help.horizontalNormalizedPosition, 3)));

            // Show returns to the first page.
            help.Show();
            Assert.Equal((0, 0f), (help.CurrentPage, help.horizontalNormalizedPosition));
            Click(Hud + "/panel_Help/btn_Close");
            Assert.False(Get(Hud + "/panel_Help").activeSelf);
        }

        [Fact]
        public void Quit_EscapeOnTheHomeScreenQuits()
        {
            Start();
            Do("key Escape");
            Assert.True(Player.Quitted);
        }

        [Fact]
        public void AdsAndAnalytics_ADesktopPlayerSkipsTheAdsAndHasAnEmptyChannel()
        {
            Start();
            // On a desktop player each ad call returns without throwing.
            GlobalControl.Instance.AddBannerAds();
            GlobalControl.Instance.ShowInt(0);
            GlobalControl.Instance.ShowRewardVideo();
            GlobalControl.Instance.RemoveBannerAds();
            Assert.False(GlobalControl.Instance.IsFirstDay());
            Assert.Equal("", GlobalControl.Instance.uMManger.GetChannel());
        }
    }
}
