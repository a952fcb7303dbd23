/*
 * Holds one essence entry as strings only, even for numeric-looking values such as attack, HP,
 * rarity and cost, plus image locations for the thumbnail, its frame and the full picture.
 */
namespace FGO_Helper
{
    class EssenceListClass
    {
        public string essenceID { get; set; }
        public string essenceName { get; set; }
        public string essenceMaxATK { get; set; }
        public string essenceMaxHP { get; set; }
        public string essenceSkill { get; set; }
        public string essenceRarity { get; set; }
        public string essenceCost { get; set; }
        public string essenceThumbnailImage { get; set; }
        public string essenceThumbnailFrame { get; set; }
        public string essenceImage { get; set; }
    }
}
