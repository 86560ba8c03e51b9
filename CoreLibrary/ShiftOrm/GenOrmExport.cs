using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CoreLibrary.Log;
using HtmlAgilityPack;

// ReSharper disable LoopCanBeConvertedToQuery
namespace CoreLibrary.ShiftOrm
{
    /// <summary>
    /// Turns the quote details item table into a list of GenericItem.
    /// </summary>
    public class GenOrmExport
    {
        readonly IReverseUi _reverseUi;

        public GenOrmExport(IReverseUi reverseUi)
        {
            _reverseUi = reverseUi;
        }

        /// <summary>
        /// Walks the direct tr children of quotedetailslist. The first row is the header and is
        /// skipped. A heading row sets the item type for the data rows below it. Any exception
        /// during the walk is logged, and the items gathered so far are returned, so a partial list
        /// can come back without an error.
        /// </summary>
        public List<GenericItem> ExportItems(string itemsPage)
        {
            var list = new List<GenericItem>();
            var rowCnt = 0;

            if (itemsPage.Contains("Click Add Item to add quote items") || itemsPage.Contains("Please enter a unique id for this new quote"))
            {
                throw new DataException("Requested quote has no items");
            }

            var doc = Utils.LoadOrmPage(itemsPage);

            var itemTable = doc.DocumentNode.SelectSingleNode("//*[@id='quotedetailslist']");
            if (itemTable == null)
            {
                throw new FormatException("OrmParser. Item table not found.");
            }

            try
            {
                // Data rows that come before any heading have state None. ProcessLine then throws,
                // which ends the walk.
                var state = ItemDataType.None;
                var isFirst = true;

                foreach (var node in itemTable.ChildNodes)
                {
                    if (node.Name != "tr")
                    {
                        continue;
                    }

                    // Counts the header and junk rows too. Used only in log messages.
                    rowCnt++;

                    if (isFirst)
                    {
                        isFirst = false;
                        continue;
                    }

                    var rowType = GetRowType(node);

                    // New
                    if (rowType == RowType.Type)
                    {
                        state = GetItemType(node);
                    }
                    // Data
                    else if (rowType == RowType.Data)
                    {
                        var line = ProcessLine(node, state, rowCnt, itemsPage);

                        if (line != null)
                        {
                            list.Add(line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _reverseUi.RemoteLogMsg(ex + "; Row count: " + rowCnt + "; Page: " + itemsPage, LogLevel.Error);

                _reverseUi.LogMsg("Row: " + rowCnt + "; " + ex.Message, LogLevel.Error);
            }

            return list;
        }

        /// <summary>
        /// Deleted rows and parse failures are logged and return null. Only an unhandled state
        /// throws.
        /// </summary>
        GenericItem ProcessLine(HtmlNode row, ItemDataType state, int rowCnt, string itemsPage)
        {
            // Read without throwing, so a bad name cell gives "Undefined Name" and the log
            // messages can still be written.
            var itemName = GetHideText(row, 1, false);

            try
            {
                if (GetTextValue(row, 2, false) == "Deleted" || GetTextValue(row, 4, false) == "Deleted")
                {
                    _reverseUi.LogMsg("Skipping deleted: " + itemName, LogLevel.Info);
                    return null;
                }

                switch (state)
                {
                    case ItemDataType.RequestRepair:
                    case ItemDataType.Repair:
                    case ItemDataType.Mechanical:
                        return ParseRepairData(row, state);
                    case ItemDataType.Paint:
                    case ItemDataType.PaintBlend:
                    case ItemDataType.PaintPearl:
                    case ItemDataType.PaintOther:
                        return ParsePaintData(row, state);
                    case ItemDataType.Parts:
                        return ParsePartData(row, state);
                    case ItemDataType.Misc:
                    case ItemDataType.Towing:
                        return ParseMiscData(row, state);
                }
            }
            catch (Exception ex)
            {
                var msg = "Error in unit: " + CommonTools.FormatSentenseCase(itemName) + ". Error: " + ex.Message;

                _reverseUi.LogMsg(msg, LogLevel.Warning);

                var remoteMsg = "Item exception. Name: " + itemName + "; Row count: " + rowCnt + "; " + ex;
                _reverseUi.RemoteLogMsg(remoteMsg + "; Page: " + itemsPage, LogLevel.Error);

                return null;
            }

            // This is outside the try, so it reaches the catch in ExportItems and stops all
            // remaining rows.
            throw new Exception("State not found!");
        }

        /// <summary>
        /// Rows whose column 2 is not "Added" hold quoted hours in column 3 and total in column 5.
        /// Authorised values come from columns 10 and 12 when column 9 says Authorised or Adjusted.
        /// "Added" rows hold hours in column 5 and total in column 7. Authorised comments replace
        /// the quoted ones.
        /// </summary>
        static RepairItem ParseRepairData(HtmlNode row, ItemDataType state)
        {
            var item = new RepairItem {Type = state};

            item.UnitName = GetHideText(row, 1);

            // Manual
            if (GetTextValue(row, 2) != "Added")
            {
                item.Hours = GetDoubleValue(row, 3);
                item.Total = GetDoubleValue(row, 5);
                if (state != ItemDataType.Mechanical)
                {
                    item.Comments = GetHideText(row, 11);
                }

                // Auth
                if (HasAuth(row, 9))
                {
                    item.AuthHours = GetDoubleValue(row, 10);
                    item.AuthTotal = GetDoubleValue(row, 12);
                    if (state != ItemDataType.Mechanical)
                    {
                        item.Comments = GetHideText(row, 16);
                    }
                    else
                    {
                        // Mechanical rows take the authorised comment from one column earlier.
                        item.Comments = GetHideText(row, 15);
                    }
                }
            }
            // Request
            else
            {
                item.Hours = GetDoubleValue(row, 5);
                item.Total = GetDoubleValue(row, 7);
            }

            return item;
        }

        static PaintItem ParsePaintData(HtmlNode row, ItemDataType state)
        {
            var item = new PaintItem {UnitName = GetHideText(row, 1), Type = state};

            // Manual
            if (GetTextValue(row, 2) != "Added")
            {
                item.Units = GetDoubleValue(row, 3);
                item.Comments = GetHideText(row, 11);

                // Auth
                if (HasAuth(row, 9))
                {
                    item.AuthUnits = GetDoubleValue(row, 10);
                    item.Comments = GetHideText(row, 16);
                }
            }
            // Request
            else
            {
                item.Units = GetDoubleValue(row, 5);
            }

            // PaintOther reads its total from column 5 in both branches. In the "Added" branch
            // this is the same column as Units.
            if (state == ItemDataType.PaintOther)
            {
                item.Total = GetDoubleValue(row, 5);
            }

            return item;
        }

        static PartItem ParsePartData(HtmlNode row, ItemDataType state)
        {
            var item = new PartItem {UnitName = GetHideText(row, 1), Type = state};

            // Manual
            if (GetTextValue(row, 2) != "Added")
            {
                // Computed before the values are parsed. When the quantity or price cell is empty,
                // the comments are cleared at the end, even when authorised. Quantity defaults to
                // 1 and price to 0 when a cell cannot be parsed.
                var bmmData = GetTextValue(row, 3) == "" || GetTextValue(row, 4) == "";

                item.Qty = GetDoubleValue(row, 3, false, 1);
                item.Price = GetDoubleValue(row, 4, false);
                item.Comments = GetHideText(row, 10);

                // Auth
                if (HasAuth(row, 9))
                {
                    item.AuthQty = GetDoubleValue(row, 10);
                    item.AuthPrice = GetDoubleValue(row, 11);
                    item.Comments = GetHideText(row, 15);
                }

                if (bmmData)
                {
                    item.Comments = "";
                }
            }
            // Request
            else
            {
                item.Qty = GetDoubleValue(row, 5);
                item.Price = GetDoubleValue(row, 6);
            }

            return item;
        }

        static MiscItem ParseMiscData(HtmlNode row, ItemDataType state)
        {
            var item = new MiscItem {UnitName = GetHideText(row, 1), Type = state};

            // Manual
            if (GetTextValue(row, 2) != "Added")
            {
                item.Price = GetDoubleValue(row, 4);
                item.Comments = GetHideText(row, 9);

                // Auth
                if (HasAuth(row, 8))
                {
                    item.AuthPrice = GetDoubleValue(row, 10);
                    item.Comments = GetHideText(row, 13);
                }
            }
            // Request
            else
            {
                item.Price = GetDoubleValue(row, 6);
            }

            return item;
        }

        /// <summary>
        /// A row with fewer than 8 child nodes throws. The hidden check runs before the data check,
        /// so a hidden row that has an onclick is still junk. Rows that match no rule throw.
        /// </summary>
        static RowType GetRowType(HtmlNode row)
        {
            if (row.ChildNodes.Count < 8)
            {
                throw new Exception("OrmParser. Row child count is less than 4");
            }

            // Cell n is child 2n+1, as in GetTextValue, so child 3 is cell 1.
            if (row.ChildNodes[3].Name == "th")
            {
                return RowType.Type;
            }

            if (row.Attributes.Contains("class") && row.Attributes["class"].Value.Contains("hidden"))
            {
                return RowType.Junk;
            }

            if (row.SelectNodes(".//td[contains(@onclick,'return false;')]") != null)
            {
                return RowType.Data;
            }

            if (row.SelectNodes(".//td[contains(@class,'listTotal')]") != null)
            {
                return RowType.Junk;
            }

            if (row.SelectNodes(".//td[contains(@class,'listBaseTotalBold')]") != null)
            {
                return RowType.Junk;
            }

            if (row.SelectNodes(".//td[contains(@class,'listGrandTotal')]") != null)
            {
                return RowType.Junk;
            }

            throw new Exception("OrmParser. Can't find row data type!");
        }

        static ItemDataType GetItemType(HtmlNode row)
        {
            // All whitespace is removed and entities are not decoded, so "Remove & Refit" arrives
            // as "Remove&amp;Refit". An unknown heading gives None.
            var type = row.ChildNodes[3].InnerText.Trim().Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace(" ", "");

            if (type == "Remove&amp;Refit")
            {
                return ItemDataType.RequestRepair;
            }
            if (type == "Repair")
            {
                return ItemDataType.Repair;
            }
            if (type == "Mechanical")
            {
                return ItemDataType.Mechanical;
            }
            if (type == "PaintStandard")
            {
                return ItemDataType.Paint;
            }
            if (type == "PaintBlend")
            {
                return ItemDataType.PaintBlend;
            }
            if (type == "Paint3LayerPearl")
            {
                return ItemDataType.PaintPearl;
            }
            if (type == "PaintOther")
            {
                return ItemDataType.PaintOther;
            }
            if (type == "Parts")
            {
                return ItemDataType.Parts;
            }
            if (type == "Misc")
            {
                return ItemDataType.Misc;
            }
            if (type == "Towing")
            {
                return ItemDataType.Towing;
            }
            return ItemDataType.None;
        }

        static bool HasAuth(HtmlNode row, int colIndex)
        {
            // A missing column reads as "", so the row counts as not authorised.
            var value = ImproveString(GetTextValue(row, colIndex, false));

            return value == "Authorised" || value == "Adjusted";
        }

        /// <summary>
        /// Cell n is child 2n+1, so column 3 is child 7. Returns "" for an empty cell. When the
        /// cell has a nested div, it returns that div's first attribute value; otherwise it returns
        /// the cell text. With throwEx false, any failure returns "Undefined Name".
        /// </summary>
        static string GetHideText(HtmlNode row, int colIndex, bool throwEx = true)
        {
            try
            {
                colIndex = colIndex * 2 + 1;

                if (row.ChildNodes.Count < colIndex)
                {
                    throw new Exception("GetHideText. Row child count is less than " + colIndex);
                }

                var nodeOuter = row.ChildNodes[colIndex];
                if (nodeOuter.ChildNodes.Count == 0)
                {
                    return "";
                }

                var nodeInner = nodeOuter.SelectSingleNode(".//div");
                if (nodeInner == null)
                {
                    return ImproveString(nodeOuter.InnerText);
                }

                if (nodeInner.Attributes.Count == 0)
                {
                    throw new Exception("GetHideText. Error case 2");
                }

                return ImproveString(nodeInner.Attributes[0].Value);
            }
            catch (Exception)
            {
                if (throwEx)
                {
                    throw;
                }

                return "Undefined Name";
            }
        }

        /// <summary>
        /// A missing cell throws, or returns defValue when throwEx is false. ImproveString returns
        /// null only for null input.
        /// </summary>
        static string GetTextValue(HtmlNode row, int colIndex, bool throwEx = true, string defValue = "")
        {
            colIndex = colIndex * 2 + 1;

            if (row.ChildNodes.Count <= colIndex)
            {
                if (throwEx)
                {
                    throw new Exception("GetTextValue. Row child count is less than " + colIndex);
                }

                return defValue;
            }

            var value = ImproveString(row.ChildNodes[colIndex].InnerText);
            if (value == null)
            {
                if (throwEx)
                {
                    throw new Exception("GetTextValue. Inner text is null. Index: " + colIndex);
                }

                return defValue;
            }

            return value;
        }

        static double GetDoubleValue(HtmlNode row, int colIndex, bool throwEx = true, double defValue = 0)
        {
            var data = GetTextValue(row, colIndex, throwEx);

            // Dollar and minus signs are both removed, so a negative amount becomes positive.
            // Example: "-$1,234.50" becomes "1,234.50", which parses as 1234.5 because
            // NumberStyles.Number allows thousands separators.
            data = data.Replace("$", "").Replace("-", "");

            double value;
            if (!double.TryParse(data, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                if (throwEx)
                {
                    throw new Exception("GetDoubleValue. Cannot convert string to double: " + data);
                }

                return defValue;
            }

            return value;
        }

        /// <summary>
        /// Trims, turns tabs and line breaks into spaces, decodes only &amp;amp;, drops &amp;nbsp;,
        /// then collapses runs of spaces. Null or empty input is returned unchanged. Example: "
        /// A\t&amp;amp;\n B&amp;nbsp; " becomes "A &amp; B".
        /// </summary>
        public static string ImproveString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            input = input.Trim().Replace("\t", " ").Replace("\n", " ").Replace("\r", " ");
            input = input.Replace("&amp;", "&").Replace("&nbsp;", "");

            var tokens = input.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", tokens);
        }
    }


}
