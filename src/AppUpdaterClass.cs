/*
 * Data holders for update information: a list of UpdateSheet entries, each with a version number,
 * an integer force flag and feature text.
 */
using System.Collections.Generic;

namespace FGO_Helper
{
    public class AppUpdaterClass
    {
        public List<UpdateSheet> UpdateSheet { get; set; }
    }
    public class UpdateSheet
    {
        public int version_number { get; set; }
        public int force_update { get; set; }
        public string update_feature { get; set; }
    }
}
