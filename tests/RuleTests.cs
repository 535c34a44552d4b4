/*
 * Exercises the coloring app's rules one fact at a time through the shared GlobalControl
 * singleton: mask parsing, album and picture merging, saved-record storage, the
 * bundled/cache/server loader, the unlocked-pictures preference, the panel stack, the object pool,
 * the new badge, and record repair on the completion and resume paths. Most tests begin with
 * Start, which comes from the static Game and JobTests imports along with Do, Record, Play, Click
 * and Item. Start(data: Data) appears to restart the app over the same data folder so saved files
 * are read back. Calls that answer through callbacks are asserted only after a Do("wait ...").
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EngineStandIn;
using UnityEngine;
using Xunit;
using static DigitalColoring.Tests.Game;
using static DigitalColoring.Tests.JobTests;

namespace DigitalColoring.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Each use reads the current instance, so every Start that runs before it is seen here.
        /// </summary>
        static GlobalControl Gc => GlobalControl.Instance;

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 text, matching the hashed file names the app gives saved
        /// records and cache entries.
        /// </summary>
        static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

        [Fact]
        public void Part_ReadsItsMaskLowBitFirstRowByRowFromItsStartPoint()
        {
            // Bits 1 and 4 are set, read low bit first.
            string mask = Convert.ToBase64String(new byte[] { 0b0001_0010 });
            Part part = LitJson.JsonMapper.ToObject<Part>($"{{\"PartWidth\":3,\"PartHeight\":2,\"PartStartPoint\":{{\"x\":10,\"y\":20}},\"Base64Str\":\"{mask}\"}}");
            // Parsing twice must not duplicate pixels: the expected list still has exactly two
            // entries.
            part.ParsePixelsVectors();
            part.ParsePixelsVectors();
            // On a 3-wide mask, bit 1 is (1,0) and bit 4 is (1,1), both offset by the start point
            // (10,20).
            Assert.Equal(new[] { new Vec2(11, 20), new Vec2(11, 21) }, part.PixelsVectors);
        }

        [Fact]
        public void Merge_SkipsKnownAlbumsAndPicturesPutsNewOnesFirstAndPlacesEveryPicture()
        {
            Start();
            Dictionary<string, Album> albums = Gc.GetAlbumDict();
            // Garden is already known, so its folder stays "garden" and the album count stays at
            // two.
            Gc.ParseAlbumData("{\"AlbumCategory\":[{\"name\":\"Garden\",\"folder\":\"elsewhere\"}]}", albums);
            Album garden = albums["Garden"];
            Assert.Equal((2, "garden"), (albums.Count, garden.albumFolderName));

            // garden_1 is already in the album, so its entry is skipped and keeps isLock false.
            // "new" goes to the front and "old" goes to the end.
            Gc.ParseImagesData("{\"TextureItems\":[{\"name\":\"garden_1\",\"isLock\":true,\"isNew\":false},{\"name\":\"old\",\"isLock\":false,\"isNew\":false},{\"name\":\"new\",\"isLock\":false,\"isNew\":true}]}", garden);
            Assert.Equal(new[] { "new", "garden_3", "garden_1", "garden_2", "garden_4", "garden_5", "old" }, garden.List_TextureInfoName);
            Assert.False(garden.Dict_TextureItem["garden_1"].isLock);
            TextureItem old = garden.Dict_TextureItem["old"];
            // Each picture gets both an anchored and a local position in the main strip and in the
            // all-pictures grid.
            Assert.Equal((new Vector2(2800, 0), new Vector3(2800, 0, 0)), (old.Main_AnchoredPosition, old.Main_LocalPosition));
            Assert.Equal((new Vector2(280, -1840), new Vector3(280, -1840, 0)), (old.All_AnchoredPosition, old.All_LocalPosition));
            // The expected content sizes are written as margin plus item sizes plus gaps, for the
            // seven pictures now in the album.
            Assert.Equal(40 + 7 * 400 + 6 * 30, garden.Main_Scroll_AlbumChildren.content.sizeDelta.x);
            Assert.Equal(60 + 4 * 500 + 3 * 20, garden.All_Scroll_AlbumChildren.content.sizeDelta.y);
        }

        [Fact]
        public void History_SavesLoadsListsAndDeletesRecordsWithHalfSizePictures()
        {
            Start();
            List<HistoricalObject> all = null;
            // The list is delivered asynchronously, so it is checked only after the wait.
            Gc.LoadAllHistorical(list => all = list);
            Do("wait 0.2");
            Assert.Empty(all);

            string record = Record("garden_1", "25%", new[] { 1 }, DateTime.Now);
            Gc.SaveHistoricalObject("garden_1", record);
            // 1025 by 801 is stored at half size, which integer division makes 512 by 400.
            var picture = new Texture2D(1025, 801, TextureFormat.RGBA32, false);
            picture.LoadRawTextureData(Enumerable.Repeat(new byte[] { 230, 57, 70, 255 }, 1025 * 801).SelectMany(b => b).ToArray());
            Gc.SaveHistoricalColoring("garden_1", picture);
            string json = "", missing = "";
            Dictionary<string, string> some = null;
            Texture2D coloring = null;
            Gc.LoadHistoricalObject("garden_1", j => json = j);
            // An unsaved name yields null rather than an error, both here and in the batch load.
            Gc.LoadHistoricalObject("garden_2", j => missing = j);
            Gc.LoadAlbumAllTextureItemHistoricalObject(new[] { "garden_1", "garden_2" }, d => some = d);
            Gc.LoadHistoricalColoring("garden_1", t => coloring = t);
            Gc.LoadAllHistorical(list => all = list);
            Do("wait 0.2");

            Assert.Equal((record, null), (json, missing));
            Assert.Equal((record, null), (some["garden_1"], some["garden_2"]));
            Assert.Equal((512, 400), (coloring.width, coloring.height));
            AssertColor(Red, Pixel(coloring, 300, 200));
            Assert.Equal("garden_1", all.Single().TextureInfoName);
            // The record file is named after the MD5 of its own full intended path inside
            // Historical/Json.
            string file = Path.Combine(Data, "Historical", "Json", Md5(Path.Combine(Data, "Historical", "Json", "garden_1")));
            Assert.True(File.Exists(file));

            Gc.DeleteHistoricalObject("garden_1");
            // Deleting a record that is already gone must not throw. Afterwards no file, JSON or
            // image, is left anywhere under Historical.
            Gc.DeleteHistoricalObject("garden_1");
            Assert.Empty(Directory.GetFiles(Path.Combine(Data, "Historical"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void Loader_TakesBundledThenCacheThenServerAndCachesWhatTheServerSent()
        {
            Start(server: true);
            string url = "https://coloring-assets.example/TextureInfoFolder_v2/sea/Json/sea_1.json";
            string cache = Path.Combine(Data, "Cache", Md5(url));
            var got = new List<(string error, string text)>();
            // The garden_1 resource is bundled, so it is used without touching the server and
            // nothing is cached.
            Gc.LoadTextureInfo("Album/garden/Json/garden_1", url, (e, t) => got.Add((e, t)));
            Do("wait 0.2");
            Assert.Contains("\"Name\":\"garden_1\"", got[0].text);
            Assert.False(File.Exists(cache));

            // sea_1 is not bundled, so it comes from the server and is written to the cache under
            // MD5(url). The line draft is cached the same way, as the raw bytes the server sent.
            Gc.LoadTextureInfo("Album/sea/Json/sea_1", url, (e, t) => got.Add((e, t)));
            Gc.LoadLineDarft("Album/sea/LineDraft/sea_1", url.Replace("Json/sea_1.json", "LineDraft/sea_1.png"), (e, t) => got.Add((e, t.name)));
            Do("wait 0.2");
            Assert.Contains("\"Name\":\"sea_1\"", got[1].text);
            Assert.Equal(got[1].text, File.ReadAllText(cache));
            Assert.Equal(File.ReadAllBytes(Path.Combine(ContentServer, "coloring-assets.example/TextureInfoFolder_v2/sea/LineDraft/sea_1.png")),
                File.ReadAllBytes(Path.Combine(Data, "Cache", Md5(url.Replace("Json/sea_1.json", "LineDraft/sea_1.png")))));

            // The cache file is overwritten and the server is made unreachable by clearing
            // WWW_ROOT. The cached text must then win, while the uncached sea_9 reports the host
            // error.
            File.WriteAllText(cache, "{\"Name\":\"cached\"}");
            Environment.SetEnvironmentVariable("WWW_ROOT", null);
            Gc.LoadTextureInfo("Album/sea/Json/sea_1", url, (e, t) => got.Add((e, t)));
            Gc.LoadTextureInfo("Album/sea/Json/sea_9", url.Replace("sea_1", "sea_9"), (e, t) => got.Add((e, t)));
            Do("wait 0.2");
            // got[2] holds the line draft's name, so the later loads land at indices 3 and 4.
            Assert.Equal((null, "{\"Name\":\"cached\"}"), got[3]);
            Assert.StartsWith("Could not resolve host", got[4].error);

            // With the server down, the loading overlay must not remain shown. Escape then quits
            // the player.
            Click(Item("sea_2"));
            Assert.False(Get("GamePanelCanvas/item_Loading").activeSelf);
            Do("key Escape");
            Assert.True(Player.Quitted);
        }

        [Fact]
        public void NoServer_LogsTheErrorAndKeepsTheBundledRows()
        {
            // Start logs the unreachable store, yet Garden keeps its five bundled pictures and Sea
            // has none.
            Assert.Contains("Could not resolve host: content-store.example", Printed(true, () => Start()));
            Assert.Equal((5, 0), (Gc.GetAlbumDict()["Garden"].Dict_TextureItem.Count, Gc.GetAlbumDict()["Sea"].Dict_TextureItem.Count));

            // With WWW_ROOT set, the server is reachable again, and a missing file gives an error
            // starting with 404.
            Environment.SetEnvironmentVariable("WWW_ROOT", ContentServer);
            string error = null;
            Gc.LoadServerAlbumData("https://content-store.example/no_such.json", (e, t) => error = e);
            Do("wait 0.2");
            Assert.StartsWith("404", error);
        }

        [Fact]
        public void UnlockedList_IsOneNewlineSeparatedPreferenceThatDropsEmptyNames()
        {
            Start();
            Assert.Empty(GlobalControl.UnlockedImages);
            // Assigning null does not clear the stored value. Each name is written followed by a
            // newline.
            GlobalControl.UnlockedImages = new List<string> { "a", "b" };
            GlobalControl.UnlockedImages = null;
            Assert.Equal("a\nb\n", PlayerPrefs.GetString("unlocked_images"));
            // Empty lines in the stored string are dropped when it is read back.
            GlobalControl.SetString("unlocked_images", "a\n\nc");
            Assert.Equal(new[] { "a", "c" }, GlobalControl.UnlockedImages);
        }

        [Fact]
        public void PanelStack_PausesResumesReusesAndIgnoresAnEmptyPop()
        {
            Start();
            Play("garden_1");
            // Opening a game hides Home and stops it from taking raycasts.
            Assert.Equal((0f, false), (Get<CanvasGroup>(Home).alpha, Get<CanvasGroup>(Home).blocksRaycasts));
            Do("key Escape");
            Assert.Equal((1f, 0f), (Get<CanvasGroup>(Home).alpha, Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha));
            GameObject board = Get("Canvas/GamePanel(Clone)");
            // Playing again reuses the existing GamePanel instance instead of creating another, so
            // Canvas still has two children.
            Play("garden_3");
            Assert.Equal(1, Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha);
            Assert.Same(board, Get("Canvas/GamePanel(Clone)"));
            Assert.Equal(2, Get("Canvas").transform.childCount);

            // This is one pop more than the panels shown. The extra pop must be ignored without
            // throwing, leaving both panels hidden.
            Gc.PopPanel();
            Gc.PopPanel();
            Gc.PopPanel();
            Assert.Equal((0f, 0f), (Get<CanvasGroup>(Home).alpha, Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha));
        }

        [Fact]
        public void Pool_ReusesReturnedObjectsAndKnowsOnlyTheNamesItSpawned()
        {
            Start();
            GameObject first = Gc.Spawn("GamePrefabs/btn_Color", Get("Canvas").transform);
            // UnSpawn deactivates the object and keeps it in the pool, so the next Spawn returns
            // this same object.
            Gc.UnSpawn(first);
            Assert.False(first.activeSelf);
            GameObject again = Gc.Spawn("GamePrefabs/btn_Color");
            Assert.Same(first, again);
            GameObject second = Gc.Spawn("GamePrefabs/btn_Color");
            Assert.NotSame(first, second);
            // A fresh SubPool that did not spawn this object leaves it untouched and active.
            new SubPool("GamePrefabs/btn_Color").UnSpawn(second);
            Assert.True(second.activeSelf);
            Gc.UnSpawnAll("GamePrefabs/btn_Color");
            Assert.False(first.activeSelf || second.activeSelf);
            // UnSpawnAll on a name the pool has never spawned throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => Gc.UnSpawnAll("GamePrefabs/never_spawned"));
        }

        [Fact]
        public void NewBadge_ShowsForThreeDaysFromTheFirstBuildAndSavedColouringUnlocks()
        {
            Start();
            const string key = "DateGarden_garden_pic";
            // The first build of a new picture stores its start time under this key.
            Assert.True(new TextureItem("Garden", "garden", "pic", false, true, null, null).isShowNewImg);
            Assert.True(PlayerPrefs.HasKey(key));
            // At 71 hours the badge still shows; at 72 hours it is gone. A picture not flagged new
            // never shows one.
            PlayerPrefs.SetString(key, (DateTime.Now - TimeSpan.FromHours(71)).ToString());
            Assert.True(new TextureItem("Garden", "garden", "pic", false, true, null, null).isShowNewImg);
            PlayerPrefs.SetString(key, (DateTime.Now - TimeSpan.FromHours(72)).ToString());
            Assert.False(new TextureItem("Garden", "garden", "pic", false, true, null, null).isShowNewImg);
            Assert.False(new TextureItem("Garden", "garden", "other", false, false, null, null).isShowNewImg);

            // After a restart, a saved coloring unlocks its picture and adds it to the unlocked
            // list.
            Gc.SaveHistoricalObject("garden_2", Record("garden_2", "33%", new[] { 1 }, DateTime.Now));
            Start(data: Data);
            Assert.False(Item("garden_2").transform.Find("LockButton").gameObject.activeSelf);
            Assert.Contains("garden_2", GlobalControl.UnlockedImages);
        }

        [Fact]
        public void CompletionScreen_RepairsARecordThatLacksPartsOrHoldsUnknownOnes()
        {
            Start();
            // One record lacks parts and one holds an unknown part 99. Both must end as exactly
            // the picture's four parts.
            foreach (int[] parts in new[] { new[] { 1 }, new[] { 1, 2, 3, 4, 99 } })
            {
                TextureInfo info = Gc.ParseTextureInfo(Resources.Load<TextAsset>("Album/garden/Json/garden_1").text);
                HistoricalObject record = Gc.ParseHistoricalObject(Record("garden_1", "100%", parts, DateTime.Now));
                TextureItem.showCompletedPanel(info, record, null);
                Do("wait 1");
                Assert.Equal(new[] { 1, 2, 3, 4 }, record.List_HistoricalColoring);
                // The repaired list is also written back to the single saved record file.
                Assert.Contains("[1,2,3,4]", File.ReadAllText(Directory.GetFiles(Path.Combine(Data, "Historical", "Json")).Single()));
                AssertColor(Yellow, Pixel(Get<UnityEngine.UI.RawImage>(Completed + "/Picture/rawImg_Coloring").texture, 768, 240));
                Do("key Escape");
            }
        }

        [Fact]
        public void NextPicture_GoesBackWhenEveryUnlockedPictureIsFinishedOrTheAlbumIsGone()
        {
            Start();
            // Together with garden_3, finished by FinishGarden3, these leave no unlocked garden
            // picture unfinished, so Next goes back Home.
            foreach (string picture in new[] { "garden_1", "garden_4", "garden_5" })
                Gc.SaveHistoricalObject(picture, Record(picture, "100%", new[] { 1, 2, 3, 4 }, DateTime.Now));
            FinishGarden3();
            Click(Completed + "/btn_NextPicture");
            Assert.Equal((0f, 1f), (Get<CanvasGroup>(Completed).alpha, Get<CanvasGroup>(Home).alpha));

            TextureInfo info = Gc.ParseTextureInfo(Resources.Load<TextAsset>("Album/garden/Json/garden_1").text);
            // Renaming the album to "Gone" points the record at an album that does not exist,
            // which also sends Next back Home.
            TextureItem.showCompletedPanel(info, Gc.ParseHistoricalObject(Record("garden_1", "100%", new[] { 1, 2, 3, 4 }, DateTime.Now).Replace("Garden", "Gone")), null);
            Do("wait 1");
            Click(Completed + "/btn_NextPicture");
            Assert.Equal((0f, 1f), (Get<CanvasGroup>(Completed).alpha, Get<CanvasGroup>(Home).alpha));
        }

        [Fact]
        public void Resume_DropsSavedPartsThatThePictureLacks()
        {
            Start();
            // Part 99 is not in garden_1. It is dropped on resume, while the saved "25%" text is
            // shown unchanged.
            Gc.SaveHistoricalObject("garden_1", Record("garden_1", "25%", new[] { 1, 99 }, DateTime.Now));
            Start(data: Data);
            Play("garden_1");
            Assert.Equal("25%", Text(Progress));
            Assert.Equal(new[] { 1 }, Gc.GetSelectedHistoricalObject().List_HistoricalColoring);
        }

        [Fact]
        public void SelectedSave_DeleteRefreshesTheListShareOpensTheCompletionScreenCancelCloses()
        {
            Start();
            Gc.SaveHistoricalObject("garden_1", Record("garden_1", "25%", new[] { 1 }, DateTime.Now));
            Gc.SaveHistoricalObject("garden_4", Record("garden_4", "100%", new[] { 1, 2, 3 }, DateTime.Now.AddDays(-1)));
            Start(data: Data);
            const string grid = Home + "/panel_Main/scroll_HistoricalAlbum", selected = Home + "/panel_Main/panel_SelectedHistorical";
            Click(Home + "/panel_Main/btn_Container/btn_HistoricalAlbum");
            Click(Item("garden_1", grid));
            Click(selected + "/btn_Cancel");
            Assert.False(Get(selected).activeSelf);

            Click(Item("garden_4", grid));
            // A 100% record offers no Continue button.
            Assert.False(Get(selected + "/btn_Continue").activeSelf);
            Click(selected + "/btn_Share");
            Assert.Equal(1, Get<CanvasGroup>(Completed).alpha);
            Do("key Escape");

            Click(Item("garden_1", grid));
            // Deleting refreshes the grid, removes only that record's file, and clears the
            // picture's progress badge in the album view.
            Click(selected + "/btn_Delete");
            Assert.Null(Item("garden_1", grid));
            Assert.NotNull(Item("garden_4", grid));
            Assert.Single(Directory.GetFiles(Path.Combine(Data, "Historical", "Json")));
            Click(Home + "/panel_Main/btn_Container/btn_Album");
            Assert.False(Item("garden_1").transform.Find("img_ColoringProgressBg").gameObject.activeSelf);
        }
    }
}
