namespace CoreLibrary.ShiftOrm
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using CoreLibrary.Orm;
    using HtmlAgilityPack;

    /// <summary>
    /// Adds items to an ORM quote with one form POST per item, after dropping those the quote
    /// already holds. The estimate is unlocked afterwards.
    /// </summary>
    public class GenOrmImport
    {
        /// <summary>
        /// Read only after an item's POST has gone through, so the item in flight is still sent
        /// before the loop stops.
        /// </summary>
        public bool Cancel { get; set; }

        private static string PostUrl => OrmSite.Url + "/orm/ormweb/repairer/quoteDetails.do";

        private const string UserAgent = OrmAuth.UserAgent;

        private string _prevPage = "no page";

        private readonly IReverseUi _reverseUi;

        private CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// Items read from the previous response. Null until the first item's response, which only
        /// sets the baseline for ExtraCheck.
        /// </summary>
        private List<GenericItem> _prevItems;

        private readonly GenOrmExport _ormExport;

        private string _jobId;

        private string _reqId;

        /// <summary>
        /// Sequence value for the next POST. Each item uses the current value and then increments
        /// it.
        /// </summary>
        private int _seqNum;

        private readonly bool _doExtraCheck = true;

        public GenOrmImport(IReverseUi reverseUi)
        {
            Cancel = false;
            _reverseUi = reverseUi;
            _ormExport = new GenOrmExport(reverseUi);
        }

        /// <summary>
        /// Unlock runs only when at least one item is left to add, and it runs even if the import
        /// throws. Logs are flushed in every case.
        /// </summary>
        public async Task Import(List<GenericItem> items, CookieContainer cookies, string jobId, string reqId)
        {
            _jobId = jobId;
            _reqId = reqId;
            _cookies = cookies;

            try
            {
                _reverseUi.LogMsg("Getting existing ORM items...", Log.LogLevel.Info);
                // Existing items come from the live quote page. If that page cannot be parsed, the
                // list is empty and every item is posted.
                items = await ExcludeExistingItems(items);
                if (items.Count > 0)
                {
                    try
                    {
                        await InnerImport(items);
                    }
                    finally
                    {
                        _reverseUi.LogMsg("Unlocking estimate...", Log.LogLevel.Info);
                        await OrmFuncs.DoUnlock(_jobId, _reqId, _cookies);
                    }
                }
                else
                {
                    _reverseUi.LogMsg("No items for ORM import!", Log.LogLevel.Info);
                }
            }
            finally
            {
                _reverseUi.FlushLogs();
            }
        }

        private async Task<List<GenericItem>> ExcludeExistingItems(List<GenericItem> items)
        {
            var itemsPage = await OrmFuncs.GetOrmItemsPage(_jobId, _reqId, _cookies);
            var ormItems = Utils.ParseItemsNoExc(itemsPage, _reverseUi);
            var itemsToAdd = new List<GenericItem>();

            foreach (var item in items)
            {
                // Items match on ToCompareString alone, so fields left out of that string do not
                // stop a match.
                var existingItem = ormItems.FirstOrDefault(s => s.ToCompareString() == item.ToCompareString());
                if (existingItem != null)
                {
                    // This list collects the matched items, which Except then removes from the
                    // input.
                    itemsToAdd.Add(item);
                    _reverseUi.LogMsg("Skipping existing item in ORM: " + item.UnitName, Log.LogLevel.Warning);
                }
            }

            // GenericItem keeps reference equality, so only the matched instances are removed. An
            // equal-looking duplicate in the input is matched on its own.
            return items.Except(itemsToAdd).ToList();
        }

        private async Task InnerImport(List<GenericItem> items)
        {
            // The server checks this value on every POST, so it has to start from the number on
            // the current quote page.
            _seqNum = await Utils.GetInitialSeqNumber(_cookies, _reqId, _jobId);

            // Import only calls this with at least one item, so Count is never zero. For example,
            // 4 items give a step of 25 and progress of 0, 25, 50, 75. This loop never reports
            // 100.
            double step = 100.0/items.Count;
            int pos = 0;

            foreach (var item in items)
            {
                _reverseUi.UpdateProgress((int)(step*pos));

                var post = ProcessSingleItem(item);

                string content = NetworkToolsAsync.DictionaryToUrl(post);
                var res = await NetworkToolsAsync.HttpPost(PostUrl, content, _cookies, UserAgent, true);
                string page = res.Body;

                // Only a DataException (text from the page's error or message list) is logged
                // remotely along with the item. Either kind of exception ends the loop, and the
                // remaining items are not posted.
                try
                {
                    Utils.CheckForErrors(page);
                    ExtraCheck(page, item);
                }
                catch (DataException e)
                {
                    _reverseUi.RemoteLogMsg("Item exception: " + e, item.ToString(), Log.LogLevel.Error);
                    throw;
                }

                // On cancel, the item just posted is not counted or logged as processed.
                if (Cancel)
                {
                    _reverseUi.LogMsg("Cancelled", Log.LogLevel.Warning);
                    break;
                }

                pos++;
                _reverseUi.LogMsg("'" + CommonTools.FormatSentenseCase(item.UnitName) + "' processed", Log.LogLevel.Info);
            }
        }

        /// <summary>
        /// Common fields go in first so that the type-specific fields can override them. The
        /// sequence number advances here, before the POST, whatever its outcome.
        /// </summary>
        private Dictionary<string, string> ProcessSingleItem(GenericItem item)
        {
            var post = new Dictionary<string, string>();

            AddCommonParams(post, item.Orientation, item.Comments, _seqNum, _reqId, _jobId);

            _seqNum++;

            // The item classes are separate subclasses, so at most one branch applies. Any other
            // subclass sends only the common fields.
            if (item is RepairItem)
            {
                ProcessRepair(post, (RepairItem)item);
            }

            if (item is PaintItem)
            {
                ProcessPaint(post, (PaintItem)item);
            }

            if (item is PartItem)
            {
                ProcessPart(post, (PartItem)item);
            }

            if (item is MiscItem)
            {
                ProcessMisc(post, (MiscItem)item);
            }

            return post;
        }

        private void ProcessRepair(Dictionary<string, string> postParams, RepairItem item)
        {
            // Repair sends 333, Mechanical 338, and every other type 332.
            var showCategory = (item.Type == ItemDataType.Repair) ? @"333" : @"332";
            if (item.Type == ItemDataType.Mechanical)
            {
                showCategory = @"338";
            }

            postParams["itemDescription"] = item.UnitName;
            postParams["showCategory"] = showCategory;
            postParams["itemUnitValueDefault"] = CommonTools.DoubleToStr(item.Rate);
            postParams["itemUnitValue"] = CommonTools.DoubleToStr(item.Rate);
            postParams["itemNumUnits"] = CommonTools.DoubleToStr(item.Hours);
            // For example, 2.5 hours at a rate of 60 gives "$" followed by DoubleToStr(150).
            postParams["itemTotal"] = "$" + CommonTools.DoubleToStr(item.Hours * item.Rate);
        }

        private void ProcessPaint(Dictionary<string, string> postParams, PaintItem item)
        {
            // By default a paint line has no unit value and a "$0.00" total. Only PaintOther
            // changes these.
            postParams["showCategory"] = "334";
            postParams["defaultRepairSubCategoryCodeId"] = "344";
            postParams["itemUnitValueDefault"] = "";
            postParams["itemUnitValue"] = "";
            postParams["itemTotal"] = "$0.00";

            // Paint and any other type send 344, PaintPearl 345, PaintBlend 346 and PaintOther
            // 347.
            var paintType = @"344";
            if (item.Type == ItemDataType.PaintPearl)
            {
                paintType = @"345";
            }
            else if (item.Type == ItemDataType.PaintBlend)
            {
                paintType = @"346";
            }
            else if (item.Type == ItemDataType.PaintOther)
            {
                paintType = @"347";
                // For example, Rate 40 and Units 3 give an override of 40 and a total of "$" plus
                // DoubleToStr(120).
                postParams["itemUnitValueOverride"] = CommonTools.DoubleToStr(item.Rate);
                postParams["itemTotal"] = "$" + CommonTools.DoubleToStr(item.Rate * item.Units);
            }

            postParams["itemDescription"] = item.UnitName;
            postParams["itemRepairSubCategoryCodeId"] = paintType;
            postParams["itemNumUnits"] = CommonTools.DoubleToStr(item.Units);
        }

        /// <summary>
        /// The server rejects a quantity that is not a whole number. CheckForErrors turns that
        /// rejection into an exception.
        /// </summary>
        private void ProcessPart(Dictionary<string, string> postParams, PartItem item)
        {
            postParams["itemDescription"] = item.UnitName;
            postParams["showCategory"] = "335";
            postParams["itemUnitValueDefault"] = "";
            postParams["itemPartNumber"] = "1";
            postParams["itemPartSource"] = item.SourceCode;
            postParams["itemPartOrientation"] = item.PartOrientCode;
            postParams["itemUnitValue"] = CommonTools.DoubleToStr(item.Price);
            postParams["itemNumUnits"] = CommonTools.DoubleToStr(item.Qty);
            postParams["itemTotal"] = "$" + CommonTools.DoubleToStr(item.Qty * item.Price);
        }

        /// <summary>
        /// A misc line always has quantity 1 and sends no itemTotal.
        /// </summary>
        private void ProcessMisc(Dictionary<string, string> postParams, MiscItem item)
        {
            postParams["itemDescription"] = item.UnitName;
            postParams["showCategory"] = "336";
            postParams["itemUnitValueDefault"] = "";
            postParams["itemUnitValue"] = CommonTools.DoubleToStr(item.Price);
            postParams["itemNumUnits"] = "1";
        }

        /// <summary>
        /// These field names and fixed values make up the quote form the server expects. The
        /// sequence field must carry the server's current number, or the page reports a sequencing
        /// error.
        /// </summary>
        private void AddCommonParams(Dictionary<string, string> postParams, string itemOrient, string comments, int seqNum, string reqId, string workNumber)
        {
            postParams["net.iaglimited.ormcore.taglib.RequestSequenceErrorsUtil"] = seqNum.ToString();
            postParams["r4qId"] = reqId;
            postParams["workNumber"] = workNumber;
            postParams["selectedMenuItem"] = "4";
            postParams["claimCorrelId"] = "0";
            postParams["supplierCorrelId"] = "0";
            postParams["thisRequestFromWithinQuoteFunction"] = "Y";
            postParams["selectedShowCategory"] = "";
            postParams["showingVariations"] = "false";
            postParams["cmdSaveMultiple"] = "Add Many";
            postParams["cmdAddItem"] = "Add Item";
            postParams["cmdSave"] = "Add Item";
            postParams["itemCode"] = "";
            postParams["isParentAreaAUS"] = "false";
            postParams["prevItemCodeValue"] = "";
            // Sent empty on every POST. ProcessPaint may overwrite both.
            postParams["itemUnitValueOverride"] = "";
            postParams["defaultRepairSubCategoryCodeId"] = "";

            postParams["itemComment"] = comments;
            postParams["selectedArea"] = itemOrient;
        }

        /// <summary>
        /// Compares the item count of each response with the count from the previous one. If the
        /// count did not grow, both pages are logged remotely, but nothing is thrown and the import
        /// goes on. The first item only sets the baseline.
        /// </summary>
        private void ExtraCheck(string itemsPage, GenericItem item)
        {
            if (!_doExtraCheck) return;

            var nextItems = _ormExport.ExportItems(itemsPage);
            if (_prevItems == null)
            {
                _prevItems = nextItems;
                _prevPage = itemsPage;
                return;
            }

            if (nextItems.Count <= _prevItems.Count)
            {
                var err = @"Note. ORM rejected item: " + item;
                _reverseUi.RemoteLogMsg(err + @", prev page", _prevPage, Log.LogLevel.Error);
                _reverseUi.RemoteLogMsg(err + @", current page", itemsPage, Log.LogLevel.Error);
            }
                
            _prevItems = nextItems;
            _prevPage = itemsPage;
        }
    }
}
