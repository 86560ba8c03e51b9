/*
 * Defines estimate line items as an abstract base holding type, unit name, comments and
 * orientation, with four subclasses for labor, paint, parts and miscellaneous charges. Each
 * subclass supplies its own validity rule and a comparison string. That string is built from the
 * base unit name and comments plus one quantity, and it leaves out totals, rates and authorised
 * values.
 */
namespace CoreLibrary.ShiftOrm
{
    using System.Reflection;

    [Obfuscation(Exclude = false, Feature = "-rename")]
    public abstract class GenericItem
    {
        public abstract bool IsValid();

        protected GenericItem()
        { 
            Type = ItemDataType.None;
            Orientation = "3";

            // ItemTools.InitItem runs after Type and Orientation are set. It also runs before any
            // subclass constructor body, so values a subclass constructor assigns later override
            // it.
            ItemTools.InitItem(this);
        }

        public ItemDataType Type { get; set; }
        public string UnitName { get; set; }
        public string Comments { get; set; }
        public string Orientation { get; set; }
        
        public override string ToString()
        {
            return Type + "; " + UnitName + "; " + ItemTools.ItemToString(this);
        }

        public virtual string ToCompareString()
        {
            // The trailing separator lets subclasses append their quantity directly. For a unit
            // named Door with comment Dent, the result is "Door; Dent; " followed by the formatted
            // number.
            return UnitName + "; " + Comments + "; ";
        }
    }

    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class RepairItem : GenericItem
    {
        public double Hours { get; set; }
        
        public double Total { get; set; }

        public double Rate { get; set; }
        
        public double AuthHours { get; set; }

        public double AuthTotal { get; set; }

        public override bool IsValid()
        {
            // A labor line with hours but no rate, or a rate but no hours, is invalid.
            return !CommonTools.IsDoubleZero(Hours) && !CommonTools.IsDoubleZero(Rate);
        }

        public override string ToCompareString()
        {
            return Type + @"; " + base.ToCompareString() + CommonTools.DoubleToStr(Hours);
        }
    }

    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class PaintItem : GenericItem
    {
        public double Units { get; set; }

        public double Amt { get; set; }

        public double Total { get; set; }

        public double Rate { get; set; }
        
        public double AuthUnits { get; set; }
        
        public double AuthAmt { get; set; }
        
        public override bool IsValid()
        {
            // Paint lines pass validation regardless of their values, including zero units.
            return true;
        }

        public override string ToCompareString()
        {
            return Type + @"; " + base.ToCompareString() + CommonTools.DoubleToStr(Units);
        }
    }

    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class PartItem : GenericItem
    {
        public PartItem()
        {
            // This runs after the base constructor and InitItem, so every new part ends with this
            // code whatever InitItem set.
            PartOrientCode = "742";
        }

        public double Price { get; set; }

        public double Qty { get; set; }

        public string PartOrientCode { get; set; }

        public string SourceCode { get; set; }

        public double AuthPrice { get; set; }

        public double AuthQty { get; set; }

        public override bool IsValid()
        {
            return !CommonTools.IsDoubleZero(Price) && !CommonTools.IsDoubleZero(Qty);
        }

        public override string ToCompareString()
        {
            // Unlike labor and paint, the part and misc strings omit Type, so items differing only
            // in Type compare equal.
            return base.ToCompareString() + CommonTools.DoubleToStr(Qty);
        }
    }

    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class MiscItem : GenericItem
    {
        public double Price { get; set; }

        public double AuthPrice { get; set; }

        public override bool IsValid()
        {
            return !CommonTools.IsDoubleZero(Price);
        }

        public override string ToCompareString()
        {
            return base.ToCompareString() + CommonTools.DoubleToStr(Price);
        }
    }
}
