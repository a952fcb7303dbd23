/*
 * Tests the servant page through rendered screen text: the class filter, the details dialog,
 * favorites, sorting, search, id matching and the loading state. Names pulls the servant names
 * from a screen so the tests can compare order. Favorites are also checked in the ServantFavorite
 * shared preferences. The last test sends all requests to a listener that never answers, so the
 * page can be seen while it is still loading.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class ServantTests : AppTest
    {
        static string[] Names(string screen) => Regex.Matches(screen, "tvServantNameList=(.*?)  ").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ServantPageFiltersShowsDetailsAndKeepsFavorites()
        {
            Start();
            RunClosingAds("drawer Servant");
            Assert.Contains("[0] ivServantThumbnail=<image " + Server.Url + "/img/thumb.png>  tvServantNameList=Altria Pendragon  tvServantClassList=Class: Saber  tvServantRarityList=Rarity: ★★★★★", Screen);
            // The class list is built from the loaded data in alphabetical order, between All
            // Class and Favorites.
            Assert.Contains("spClass [spinner \"All Class\" of: All Class, Archer, Caster, Lancer, Saber, Favorites]", Screen);
            Assert.DoesNotContain("tvNoteLoading", Screen);
            Assert.Equal(new[] { "Cu Chulainn" }, Names(RunClosingAds("select spClass Lancer")));

            RunClosingAds("select spClass All Class");
            RunClosingAds("item servantList 0");
            // The dialog puts the name, the Japanese name and the stars on separate lines. Stats
            // use thousands separators, as in 11,221.
            Assert.Contains("|   tvServantName \"Altria Pendragon\n|   アルトリア・ペンドラゴン\n|   ★★★★★\"", Screen);
            Assert.Contains("Max ATK \t: 11,221\n|   Max HP \t: 15,150", Screen);
            Assert.Contains("NP Gain \t\t\t: 0.86%\n|   Star Weight \t: 100\n|   Star Rate \t\t: 10.0%\n|   Death Rate \t: 21.0%\n|   Attribute \t\t\t: Earth\n|   Traits: \n|   Dragon, King, Saberface", Screen);
            // Each card slot shows the pattern image for its card type.
            Assert.Contains("ivB1 <image @drawable/pattern_quick>\n|   ivB2 <image @drawable/pattern_art>\n|   ivB3 <image @drawable/pattern_buster>", Screen);
            Assert.Contains("Quick Hit \t: 2\n|   Art Hit \t\t\t: 2\n|   Buster Hit \t: 1\n|   Extra Hit \t\t: 3\n|   NP Hit \t\t\t: 1", Screen);
            Assert.Contains("Charisma B\n|   Increases party's attack by 18% for 3 turns.\n|   Target: All Allies", Screen);
            Assert.Contains("Magic Resistance A (Passive)\n|   Increases own debuff resistance by 20%.\n|   \n|   Noble Phantasm: \n|   Excalibur\n|   Deals heavy damage", Screen);
            Assert.Contains("> toast: Altria Pendragon is added to favorites", RunClosingAds("button Favorite"));

            RunClosingAds("select spClass Favorites");
            Assert.Equal(new[] { "Altria Pendragon" }, Names(Screen));
            RunClosingAds("item servantList 0");
            RunClosingAds("button Un-Favorite");
            Assert.Contains("servantList [list, 0 rows]", Screen);
            // After the last favorite is removed, the stored list is an empty string; null would
            // mean the key is missing.
            Assert.Equal("", Android.App.Application.Context.GetSharedPreferences("ServantFavorite", 0).GetString("list", null));

            RunClosingAds("select spClass Saber");
            AssertMoreInfo("servantList", "Wikia|fategrandorder.wikia.com/wiki/Artoria_Pendragon", "GamePress|https://grandorder.gamepress.gg/servant/Altria-Pendragon", "Cirnopedia|fate-go.cirnopedia.org/servant_profile.php?servant=002");
        }

        [Fact]
        public void SortsOrderWhatIsShownAndSearchIgnoresCase()
        {
            Start();
            RunClosingAds("drawer Servant");
            // The default order is by ID. Class sorts by class name alphabetically (Archer,
            // Caster, Lancer, Saber), and Max ATK and Max HP run from high to low.
            Assert.Equal(new[] { "Altria Pendragon", "EMIYA", "Cu Chulainn (Caster)", "Cu Chulainn" }, Names(Screen));
            Assert.Equal(new[] { "Altria Pendragon", "Cu Chulainn", "Cu Chulainn (Caster)", "EMIYA" }, Names(RunClosingAds("select spSort Name")));
            Assert.Equal(new[] { "EMIYA", "Cu Chulainn (Caster)", "Cu Chulainn", "Altria Pendragon" }, Names(RunClosingAds("select spSort Class")));
            Assert.Equal("Altria Pendragon|EMIYA", string.Join("|", Names(RunClosingAds("select spSort Rarity")).Take(2)));
            Assert.Equal(new[] { "Altria Pendragon", "EMIYA", "Cu Chulainn", "Cu Chulainn (Caster)" }, Names(RunClosingAds("select spSort Max ATK")));
            Assert.Equal(new[] { "Altria Pendragon", "EMIYA", "Cu Chulainn (Caster)", "Cu Chulainn" }, Names(RunClosingAds("select spSort Max HP")));

            // The upper-case partial query matches both Cu Chulainn entries, so search ignores
            // case and matches within names.
            Run("type etSearch CU CHU");
            Assert.Equal(new[] { "Cu Chulainn (Caster)", "Cu Chulainn" }, Names(RunClosingAds("click btnSearch")));
            Run("type etSearch ");
            Assert.Equal(4, Names(RunClosingAds("click btnSearch")).Length);
        }

        [Fact]
        public void FavoritesMatchWholeIdsAndRowsWithoutANameAreDropped()
        {
            OwnData(dir =>
            {
                string sheet = Path.Combine(dir, "sheets/YOUR_SHEET_ID/Servant.tsv");
                // Ids 011 and 012 become 1 and 12, so one id is a prefix of another. The two
                // appended rows carry only an id and must not appear, which leaves 4 rows.
                File.WriteAllText(sheet, File.ReadAllText(sheet).Replace("\n011\t", "\n1\t").Replace("\n012\t", "\n12\t") + "098\n099\n");
            });
            Start();
            RunClosingAds("drawer Servant");
            Assert.Contains("servantList [list, 4 rows]", Screen);
            // The position is read from the screen because the changed ids may reorder the list.
            RunClosingAds("item servantList " + Array.IndexOf(Names(Screen), "Cu Chulainn (Caster)"));
            RunClosingAds("button Favorite");
            Assert.Equal(new[] { "Cu Chulainn (Caster)" }, Names(RunClosingAds("select spClass Favorites")));
        }

        [Fact]
        public void ControlsStayDisabledWhileLoadingAndOffline()
        {
            var hung = new TcpListener(IPAddress.Loopback, 0);
            hung.Start();
            // The listener is started but never accepts, and scriptHost is set before Start, so
            // every data request hangs. The idle bound of 1 second keeps each Run short.
            MyHelperClass.scriptHost = "http://127.0.0.1:" + ((IPEndPoint)hung.LocalEndpoint).Port;
            Device.IdleBound = TimeSpan.FromSeconds(1);
            try
            {
                Start();
                Run("drawer Servant");
                // While loading, the progress bar and note are shown and search is disabled. The
                // class spinner is empty, and the sort spinner already has its fixed options but
                // is disabled.
                Assert.Contains("pbLoading (loading...)\n    tvNoteLoading \"Loading the servant list...\"\n    etSearch [edit \"\" (hint: Servant name)] (disabled)\n    btnSearch [Search] (disabled)", Screen);
                Assert.Contains("spClass [spinner empty of: ] (disabled)\n    spSort [spinner \"ID\" of: ID, Name, Class, Rarity, Max ATK, Max HP] (disabled)", Screen);

                Run("offline");
                Run("menu refreshItem");
                // A refresh while offline removes the progress bar, but the note stays and the
                // controls remain disabled, so typing is refused.
                Assert.DoesNotContain("pbLoading", Screen);
                Assert.Contains("tvNoteLoading \"Loading the servant list...\"\n    etSearch [edit \"\" (hint: Servant name)] (disabled)", Screen);
                Assert.StartsWith("refused: etSearch is disabled", Run("type etSearch x"));
            }
            finally { Device.IdleBound = TimeSpan.FromSeconds(10); hung.Stop(); }
        }
    }
}
