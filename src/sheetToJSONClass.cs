/*
 * Gives the JSON from the sheet web app a typed shape to deserialize into. sheetToJSONClass holds
 * the row list, and Row gathers the columns of every tab into one class, so each tab's response
 * goes into the same type.
 */
using System.Collections.Generic;

namespace FGO_Helper
{
    /// <summary>
    /// Shape of every sheet the web app returns: {"rows":[{column: value, ...}, ...]}. Property
    /// names must match the sheet's column names exactly.
    /// </summary>
    public class sheetToJSONClass
    {
        public List<Row> rows { get; set; }
    }

    /// <summary>
    /// One sheet row. Each tab fills only its own columns; the others stay null.
    /// </summary>
    public class Row
    {
        //UpdateSheet
        public int version_number { get; set; }
        /// <summary>
        /// version_number and force_update are the only int columns. They must hold whole numbers,
        /// and in rows of other tabs they read 0 rather than null.
        /// </summary>
        public int force_update { get; set; }
        public string update_feature { get; set; }

        //News, Maintenance, Update, Trouble
        public string news_date { get; set; }
        /// <summary>
        /// The same three news columns serve four tabs, so a Row alone does not tell which tab it
        /// came from. news_date stays text and compares as characters, not as a date.
        /// </summary>
        public string news_title { get; set; }
        public string news_link { get; set; }

        //Servant
        public string servant_id { get; set; }
        public string servant_name_jp { get; set; }
        public string servant_name_us { get; set; }
        public string servant_rarity { get; set; }
        public string servant_cost { get; set; }
        public string servant_maxHP { get; set; }
        public string servant_maxATK { get; set; }
        public string servant_image_1st { get; set; }
        public string servant_image_4th { get; set; }
        public string servant_thumbnail { get; set; }
        public string servant_class { get; set; }
        public string servant_NP_gain { get; set; }
        public string servant_star_weight { get; set; }
        public string servant_star_rate { get; set; }
        public string servant_death_rate { get; set; }
        public string servant_attribute { get; set; }
        public string servant_traits { get; set; }
        public string servant_deck { get; set; }
        public string servant_quick_hit { get; set; }
        public string servant_art_hit { get; set; }
        public string servant_buster_hit { get; set; }
        public string servant_extra_hit { get; set; }
        public string servant_np_hit { get; set; }
        public string servant_skill_1 { get; set; }
        public string servant_skill_2 { get; set; }
        public string servant_skill_3 { get; set; }
        public string servant_skill_4 { get; set; }
        public string servant_skill_5 { get; set; }
        public string servant_skill_6 { get; set; }
        public string servant_skill_7 { get; set; }
        public string servant_skill_8 { get; set; }
        public string servant_skill_9 { get; set; }
        public string servant_skill_np { get; set; }

        //CraftEssence
        public string CE_ID { get; set; }
        public string CE_Name { get; set; }
        /// <summary>
        /// CE stats, rarity and cost are strings like the servant columns, so they need parsing
        /// before any arithmetic.
        /// </summary>
        public string CE_MaxATK { get; set; }
        public string CE_MaxHP { get; set; }
        public string CE_Skill { get; set; }
        public string CE_Rarity { get; set; }
        public string CE_Cost { get; set; }
        public string CE_Thumbnail_Image { get; set; }
        public string CE_Thumbnail_Frame { get; set; }
        public string CE_Image { get; set; }

        //FGO_NA, FGO_JP and MysticCode
        public string Name { get; set; }
        /// <summary>
        /// Name and R1 to R5 are shared by the FGO_NA, FGO_JP and MysticCode tabs, so the same
        /// property holds different data depending on which tab was requested.
        /// </summary>
        public string R1 { get; set; }
        public string R2 { get; set; }
        public string R3 { get; set; }
        public string R4 { get; set; }
        public string R5 { get; set; }
        public string Mat_Image { get; set; }
        public string Skill_Name { get; set; }
        public string Skill_Description { get; set; }
        public string Level_1 { get; set; }
        public string Level_10 { get; set; }
        public string MC_Image_Male { get; set; }
        public string MC_Image_Female { get; set; }
    }
}
