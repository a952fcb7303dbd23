/*
 * Data shapes: a wrapper holding a list of MysticCode entries, each with a name, skill name,
 * description and level 1 and level 10 values.
 */
using System.Collections.Generic;

namespace FGO_Helper
{
    class MysticCodeClass
    {
        public List<MysticCode> MysticCode { get; set; }
    }

    public class MysticCode
    {
        public string Name { get; set; }
        public string Skill_Name { get; set; }
        public string Skill_Description { get; set; }
        public string Level_1 { get; set; }
        public string Level_10 { get; set; }
        
    }
}
