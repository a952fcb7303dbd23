/*
 * Tests the material and mystic code pages through rendered screen text. Areas flattens each
 * material row into "area;quest;AP;drop rate", so order and content can be compared as plain
 * strings. The material tests cover the spinners, sorting, the contribution link, per-region data
 * and page reuse. The mystic code tests cover grouping skills under each outfit, exact matching of
 * outfit names, and the offline state.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Widget;
using StandIn;
using Xunit;

namespace FGO_Helper.Tests
{
    public class MaterialMysticCodeTests : AppTest
    {
        /// <summary>
        /// The first three groups are lazy and stop at the next column title, and the last takes
        /// the rest of the line; e.g. "Camelot;Holy Land;22;55.2 %".
        /// </summary>
        static string[] Areas(string screen) => Regex.Matches(screen, "tv_material_col1=(.*?)  tv_material_col2_title=Quest  tv_material_col2=(.*?)  tv_material_col3_title=AP  tv_material_col3=(.*?)  tv_material_col4_title=Drop Rate  tv_material_col4=(.*)")
            .Select(m => string.Join(";", m.Groups.Values.Skip(1).Select(g => g.Value))).ToArray();

        [Fact]
        public void MaterialPageListsEachLocationAndSorts()
        {
            Start();
            RunClosingAds("drawer Material (NA)");
            Assert.Contains("spMaterial [spinner \"Dragon Fang\" of: Dragon Fang, Phoenix Feather, Void's Dust]\n    spSort [spinner \"Default\" of: Default, AP Cost, Drop Rate]\n    ivMaterial <image " + Server.Url + "/img/material.png>", Screen);

            // This is the sheet's own row order. AP Cost sorts ascending (8 Fuyuki, 20 Orleans, 21
            // Babylonia, 22 Camelot). Drop Rate sorts descending (55.2, 12.0, 7.0, 3.0).
            string[] sheetOrder = { "Camelot;Holy Land;22;55.2 %", "Babylonia;Ur;21;3.0 %", "Fuyuki;Bridge;8;12.0 %", "Orleans;Forest;20;7.0 %" };
            Assert.Equal(sheetOrder, Areas(RunClosingAds("select spMaterial Void's Dust")));
            Assert.Equal(new[] { "Fuyuki", "Orleans", "Babylonia", "Camelot" }, Areas(RunClosingAds("select spSort AP Cost")).Select(a => a.Split(';')[0]));
            Assert.Equal(new[] { "Camelot", "Fuyuki", "Orleans", "Babylonia" }, Areas(RunClosingAds("select spSort Drop Rate")).Select(a => a.Split(';')[0]));
            // Choosing Default again brings back the sheet order, so the earlier sorts did not
            // reorder the stored rows.
            Assert.Equal(sheetOrder, Areas(RunClosingAds("select spSort Default")));
            // Choosing another material replaces the rows with that material's single location.
            Assert.Equal(new[] { "Okeanos;Forest;21;30.0 %" }, Areas(RunClosingAds("select spMaterial Phoenix Feather")));

            RunClosingAds("click tvNote2");
            // LastIntent is written as action then data, so this checks that a VIEW intent opened
            // the contribution sheet.
            Assert.Equal("VIEW https://docs.google.com/spreadsheets/d/YOUR_CONTRIBUTION_SHEET_ID/edit#gid=167566903", LastIntent);
        }

        [Fact]
        public void EachRegionLoadsItsOwnTabAndTheSameRegionKeepsThePage()
        {
            Start();
            RunClosingAds("drawer Material (JP)");
            // The JP entry loads a different material list, and Dragon Fang has different
            // locations there.
            Assert.Contains("spMaterial [spinner \"Dragon Fang\" of: Dragon Fang, Octuplet Crystals]", Screen);
            Assert.Equal(new[] { "Fuyuki;Ryudoji Temple;9;27.0 %", "Septem;Gaul;15;40.0 %" }, Areas(Screen));
            // Keeping the view instance shows whether the page is rebuilt: going to another page
            // and back to the same region must give back the very same spinner.
            var page = Device.Top.FindViewById<Spinner>(Resource.Id.spMaterial);
            RunClosingAds("drawer News (NA)");
            RunClosingAds("drawer Material (JP)");
            Assert.Same(page, Device.Top.FindViewById<Spinner>(Resource.Id.spMaterial));

            // Switching regions reloads the page with NA data, where Dragon Fang has 3 locations.
            RunClosingAds("drawer Material (NA)");
            Assert.Contains("spMaterial [spinner \"Dragon Fang\" of: Dragon Fang, Phoenix Feather, Void's Dust]", Screen);
            Assert.Equal(3, Areas(Screen).Length);
        }

        [Fact]
        public void MysticCodePageListsEachOutfitOnceWithItsSkills()
        {
            Start();
            RunClosingAds("drawer Mystic Code");
            // The spinner names each outfit once even though the first outfit has 3 skill rows.
            Assert.Contains("spMysticCode [spinner \"Mage's Association Uniform\" of: Mage's Association Uniform, Chaldea Combat Uniform]\n"
                + "    ivMale <image " + Server.Url + "/img/mc_male.png>\n    ivFemale <image " + Server.Url + "/img/mc_female.png>\n    myList [list, 3 rows]", Screen);
            RunClosingAds("select spMysticCode Chaldea Combat Uniform");
            Assert.Contains("[0] mcSkillName=Reinforce  mcSkillDescription=Increases party attack for 3 turns.  mcSkillLevel1=Level 1: 10%  mcSkillLevel10=Level 10: 20%", Screen);
            Assert.Contains("[2] mcSkillName=Gandr", Screen);
        }

        [Fact]
        public void AnOutfitNamedWithinAnotherKeepsItsEntry()
        {
            // The appended outfit's name is contained in "Chaldea Combat Uniform". Selecting it
            // must show only its own single skill, not rows whose name merely contains it.
            OwnData(dir => File.AppendAllText(Path.Combine(dir, "sheets/YOUR_MYSTIC_CODE_SHEET_ID/MysticCode.tsv"), "Combat Uniform\tGandr\tStuns one enemy for 1 turn.\t1 turn\t1 turn\t" + Server.Url + "/img/mc_male.png\t" + Server.Url + "/img/mc_female.png\n"));
            Start();
            RunClosingAds("drawer Mystic Code");
            RunClosingAds("select spMysticCode Combat Uniform");
            Assert.Contains("spMysticCode [spinner \"Combat Uniform\" of: Mage's Association Uniform, Chaldea Combat Uniform, Combat Uniform]", Screen);
            Assert.Contains("myList [list, 1 rows]\n        [0] mcSkillName=Gandr", Screen);
        }

        [Fact]
        public void OfflineLeavesTheSpinnersDisabled()
        {
            Run("offline");
            Start();
            Run("drawer Material (NA)");
            // Offline, the material spinner gets no entries and both spinners are disabled. The
            // sort spinner keeps its fixed options.
            Assert.Contains("spMaterial [spinner empty of: ] (disabled)\n    spSort [spinner \"Default\" of: Default, AP Cost, Drop Rate] (disabled)", Screen);
            Run("drawer Mystic Code");
            Assert.Contains("spMysticCode [spinner empty of: ] (disabled)", Screen);
        }
    }
}
