/*
 * Collects an estimate's line items into separate lists by category, with labor, paint, parts and
 * miscellaneous each split further. Every list is created empty with the object, so callers can
 * add or enumerate without null checks.
 */
namespace CoreLibrary.ShiftOrm
{
    using System.Collections.Generic;

    public class ItemData
    {
        public List<RepairItem> RequestRepairs = new List<RepairItem>();
        public List<RepairItem> Repairs = new List<RepairItem>();
        public List<RepairItem> Mech = new List<RepairItem>();
        public List<PaintItem> Paint = new List<PaintItem>();
        public List<PaintItem> PaintBlend = new List<PaintItem>();
        public List<PaintItem> PaintPearl = new List<PaintItem>();
        public List<PaintItem> PaintOther = new List<PaintItem>();
        public List<PartItem> Parts = new List<PartItem>();
        public List<MiscItem> Misc = new List<MiscItem>();
        public List<MiscItem> Towing = new List<MiscItem>();
    }
}
