/*
 * Carries one servant's data as plain string properties with no logic of its own;
 * ServantListListViewAdapter reads the thumbnail, US name, class and rarity of each instance to
 * fill a list row.
 */
namespace FGO_Helper
{
    /// <summary>
    /// One servant row, kept as strings as read, including the numeric stats.
    /// </summary>
    class ServantListClass
    {
        public string servantId { get; set; }
        public string servantNameUS { get; set; }
        public string servantNameJP { get; set; }
        /// <summary>
        /// Rarity, cost and the stats below stay text, so sorting or comparing them goes by
        /// characters ("10" sorts before "9") unless they are parsed first.
        /// </summary>
        public string servantRarity { get; set; }
        public string servantCost { get; set; }
        public string servantMaxHP { get; set; }
        public string servantMaxATK { get; set; }
        public string servantImage1 { get; set; }
        public string servantImage2 { get; set; }
        /// <summary>
        /// The adapter passes this as is to Picasso's Load(string), so it must hold a path or URL
        /// that Picasso can fetch.
        /// </summary>
        public string servantThumbnail { get; set; }
        public string servantClass { get; set; }
        public string servantNPGain { get; set; }
        public string servantStarWeight { get; set; }
        public string servantStarRate { get; set; }
        public string servantDeathRate { get; set; }
        public string servantAttribute { get; set; }
        public string servantTraits { get; set; }
        public string servantDeck { get; set; }
        public string servantQuickHit { get; set; }
        public string servantArtHit { get; set; }
        public string servantBusterHit { get; set; }
        public string servantExtraHit { get; set; }
        public string servantNPHit { get; set; }
        public string servantSkill1 { get; set; }
        public string servantSkill2 { get; set; }
        public string servantSkill3 { get; set; }
        public string servantSkill4 { get; set; }
        public string servantSkill5 { get; set; }
        public string servantSkill6 { get; set; }
        public string servantSkill7 { get; set; }
        public string servantSkill8 { get; set; }
        public string servantSkill9 { get; set; }
        public string servantSkillNP { get; set; }
    }
}
