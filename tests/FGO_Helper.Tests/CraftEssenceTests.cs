/*
 * Drives the craft essence page through AppTest's text commands and checks the rendered screen
 * text. Start launches the app, and Run or RunClosingAds sends one command and returns the screen.
 * Tests that change data call OwnData first, which rewrites sheet files in the data directory
 * before the app reads them. Names pulls the row names from a screen, so tests can compare list
 * order without matching whole rows. The tests cover listing, the details dialog, favorites,
 * sorting, search, offline and failed loads, and matching favorites by id.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class CraftEssenceTests : AppTest
    {
        /// <summary>
        /// The lazy group stops at the first double space, which separates a row's fields;
        /// "tvName=Azoth Blade  tvRarity=..." gives "Azoth Blade".
        /// </summary>
        static string[] Names(string screen) => Regex.Matches(screen, "tvName=(.*?)  ").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void CraftEssencePageListsShowsDetailsAndKeepsFavorites()
        {
            Start();
            RunClosingAds("drawer Craft Essence");
            // Row 0 shows images loaded from the server, while row 3 shows the Blank drawable and
            // ends after its rarity with no ATK or HP fields. The check covers rows that lack an
            // image or stats.
            Assert.Contains("[0] imageView=<image " + Server.Url + "/img/thumb.png>  imageViewFrame=<image " + Server.Url + "/img/frame.png>  tvName=Azoth Blade  tvRarity=Rarity: ★★★  tvAtk=Max ATK: 500 |   tvHP=Max HP: 300", Screen);
            Assert.Contains("[3] imageView=<image @drawable/Blank>  imageViewFrame=<image @drawable/Blank>  tvName=Mona Lisa  tvRarity=Rarity: ★★★★\n", Screen);
            // After a successful load, the filtered-out row is absent and no control is still
            // marked disabled.
            Assert.DoesNotContain("Deleted Row", Screen);
            Assert.DoesNotContain("(disabled)", Screen);

            // Position 2 in the default order opens Formal Craft's dialog. The expected text
            // includes the tab padding that the dialog writes between each label and its value.
            RunClosingAds("item lvCraftEssenceSearch 2");
            Assert.Contains("|   tvTitleSkill \"Formal Craft (★★★★★)\"\n|   ivIconSkill <image " + Server.Url + "/img/card.png>\n|   tvContentSkill \"Cost \t\t\t: 12\n|   Max ATK\t: 1000\n|   Max HP\t\t: 1200\n|   \n|   Skill: \n|   \n|   Increases Arts performance by 10%.\"", Screen);
            Assert.Contains("> toast: Formal Craft added to favorites", RunClosingAds("button Favorite"));
            // The Favorites type lists only favorited entries, so exactly one name is left.
            Assert.Equal(new[] { "Formal Craft" }, Names(RunClosingAds("select spinnerCraftEssenceSearchType Favorites")));
            RunClosingAds("item lvCraftEssenceSearch 0");
            RunClosingAds("button Un-Favorite");
            // Un-favoriting while the Favorites view is shown removes the row at once, which
            // leaves the list empty.
            Assert.Contains("lvCraftEssenceSearch [list, 0 rows]", Screen);

            RunClosingAds("select spinnerCraftEssenceSearchType All");
            // Switching back to All puts Azoth Blade first again, and its links are checked by
            // label and expected URL text.
            AssertMoreInfo("lvCraftEssenceSearch", "Wikia|fategrandorder.wikia.com/wiki/Azoth_Blade", "GamePress|https://grandorder.gamepress.gg/craft-essences/Azoth-Blade", "Cirnopedia|craft_essence_profile.php?essence=0009");
        }

        [Fact]
        public void SortsUsePaddedStatsAndSearchIgnoresCase()
        {
            Start();
            RunClosingAds("drawer Craft Essence");
            Assert.Equal(new[] { "Azoth Blade", "Formal Craft", "Kaleidoscope", "Mona Lisa" }, Names(RunClosingAds("select spinnerCraftEssenceSearchSort Name")));
            // Max ATK sorts from high to low. Mona Lisa has no ATK shown in its row and sorts
            // last.
            Assert.Equal(new[] { "Kaleidoscope", "Formal Craft", "Azoth Blade", "Mona Lisa" }, Names(RunClosingAds("select spinnerCraftEssenceSearchSort Max ATK")));
            Assert.Equal(new[] { "Formal Craft", "Azoth Blade" }, Names(RunClosingAds("select spinnerCraftEssenceSearchSort Max HP")).Take(2));
            // The last row after the Rarity sort is three stars, so that sort runs from high to
            // low.
            Assert.Equal("★★★", Regex.Matches(RunClosingAds("select spinnerCraftEssenceSearchSort Rarity"), "tvRarity=Rarity: (\\S+)").Last().Groups[1].Value);

            // The upper-case query still finds Formal Craft, so matching ignores case. Searching
            // with an empty query restores all 4 rows.
            Run("type etSearchCraftEssence CRAFT");
            Assert.Equal(new[] { "Formal Craft" }, Names(RunClosingAds("click btnSearchCraftEssence")));
            Run("type etSearchCraftEssence ");
            Assert.Equal(4, Names(RunClosingAds("click btnSearchCraftEssence")).Length);
        }

        [Fact]
        public void OfflineOrAFailedDownloadLeavesTheControlsDisabled()
        {
            Run("offline");
            Start();
            Run("drawer Craft Essence");
            Assert.Contains("etSearchCraftEssence [edit \"\" (hint: Craft essence name)] (disabled)\n    btnSearchCraftEssence [Search] (disabled)", Screen);
            Assert.Contains("lvCraftEssenceSearch [list, 0 rows]", Screen);

            Run("online");
            // Deleting the sheet makes the refresh fail. The failure shows a toast and leaves the
            // search button disabled.
            OwnData(dir => File.Delete(Path.Combine(dir, "sheets/SHEET_ID/CraftEssence.tsv")));
            Assert.Contains("> toast: Error Getting Craft Essence Data", Run("menu refreshItem"));
            Assert.Contains("btnSearchCraftEssence [Search] (disabled)", Screen);
        }

        [Fact]
        public void FavoritesMatchWholeIds()
        {
            OwnData(dir =>
            {
                string sheet = Path.Combine(dir, "sheets/SHEET_ID/CraftEssence.tsv");
                // Id 0009 (the id in Azoth Blade's last link) becomes 4 and 0040 becomes 40, so
                // one id is a prefix of another. The favorites view must still hold only Formal
                // Craft.
                File.WriteAllText(sheet, File.ReadAllText(sheet).Replace("\n0040\t", "\n40\t").Replace("\n0009\t", "\n4\t"));
            });
            Start();
            RunClosingAds("drawer Craft Essence");
            // The position is read from the screen because the changed ids may reorder the list.
            RunClosingAds("item lvCraftEssenceSearch " + Array.IndexOf(Names(Screen), "Formal Craft"));
            RunClosingAds("button Favorite");
            Assert.Equal(new[] { "Formal Craft" }, Names(RunClosingAds("select spinnerCraftEssenceSearchType Favorites")));
        }
    }
}
