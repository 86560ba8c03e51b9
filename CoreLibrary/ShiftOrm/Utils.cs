/*
 * Helpers for reading ORM HTML pages with HtmlAgilityPack. They load a page into a document, turn
 * a page into items without letting errors escape, read the request sequence number from a quote
 * details page, and convert error text on a page into exceptions. CheckForErrors raises
 * DataException only for errors found by ExtractOrmError, and DataException is the type
 * ParseItemsNoExc discards without logging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Threading.Tasks;
using CoreLibrary.Log;
using HtmlAgilityPack;

namespace CoreLibrary.ShiftOrm
{
    class Utils
    {
        public static HtmlDocument LoadOrmPage(string page)
        {
            page = page.Replace("<!-- Show the appropriate number of decimal places -->", "");

            // Clears HtmlAgilityPack's special flags for form elements so their contents are
            // parsed as child nodes. This is a static setting and affects every document parsed
            // afterwards.
            HtmlNode.ElementsFlags.Remove("form");

            var doc = new HtmlDocument();
            doc.LoadHtml(page);

            return doc;
        }

        public static List<GenericItem> ParseItemsNoExc(string page, IReverseUi reverseUi)
        {
            var list = new List<GenericItem>();

            // On any failure the empty list is returned: DataException is dropped silently, and
            // any other exception is first logged remotely at Error level.
            try
            {
                var orm = new GenOrmExport(reverseUi);
                list = orm.ExportItems(page);
            }
            catch (DataException)
            {
            }
            catch (Exception ex)
            {
                reverseUi.RemoteLogMsg(ex.ToString(), LogLevel.Error);
            }

            return list;
        }

        public static async Task<int> GetInitialSeqNumber(CookieContainer cookies, string reqId, string workNumber)
        {
            var url = string.Format(Orm.OrmSite.Url + "/orm/ormweb/repairer/quoteDetails.do?selectedMenuItem=4&workNumber={0}&r4qId={1}", workNumber, reqId);

            var itemPageRet = await NetworkToolsAsync.HttpGet(url, cookies);
            var itemsPage = itemPageRet.Body;

            var doc = LoadOrmPage(itemsPage);

            var node = doc.DocumentNode.SelectSingleNode("//input[@name='net.iaglimited.ormcore.taglib.RequestSequenceErrorsUtil']");
            // A missing hidden input and a missing value attribute both fall back to sequence
            // number 1, while a value that is present but not an integer throws.
            if (node == null)
            {
                return 1;
            }

            var strSeq = node.GetAttributeValue("value", null);
            if (strSeq == null)
            {
                return 1;
            }

            var seqNum = 0;
            if (!int.TryParse(strSeq, out seqNum))
            {
                throw new Exception("Can't parse sequence number: " + strSeq);
            }

            return seqNum;
        }

        public static void CheckForErrors(string itemsPage)
        {
            // The fixed phrases are checked first and each throws a plain Exception with its own
            // message; only a page that contains none of them reaches the generic error
            // extraction.
            if (itemsPage.Contains("has had this item locked since"))
            {
                throw new Exception("Claim is locked. Please unlock it first.");
            }

            if (itemsPage.Contains("request sequencing error has occurred"))
            {
                throw new Exception("Sequence error occured. Please try again.");
            }

            if (itemsPage.Contains("Quantity must be a whole number"))
            {
                throw new Exception("Quantity for part must be a whole number");
            }

            if (itemsPage.Contains("Orientation must be entered"))
            {
                throw new Exception("Please set initial parameters for quote in ORM. Orientation is not set.");
            }

            if (itemsPage.Contains("This item is in a final state. To remove this item"))
            {
                throw new Exception("ORM quote is in final state");
            }

            var err = ExtractOrmError(itemsPage);
            if (!string.IsNullOrEmpty(err))
            {
                throw new DataException("ORM error: " + err);
            }
        }

        private static string ExtractOrmError(string page)
        {
            page = page.Replace("<!-- Show the appropriate number of decimal places -->", "");

            HtmlNode.ElementsFlags.Remove("form");

            var doc = new HtmlDocument();
            doc.LoadHtml(page);

            var genErrors = doc.DocumentNode.SelectSingleNode("//*[@id='generalErrorsUl']");
            var genMessages = doc.DocumentNode.SelectSingleNode("//*[@id='generalMessagesUl']");

            // The general errors list wins. The general messages list is read only when the errors
            // list yields nothing, so an informational message is also thrown by CheckForErrors.
            var txtErr = ExtractTextPart(genErrors);
            if (string.IsNullOrEmpty(txtErr))
            {
                return ExtractTextPart(genMessages);
            }

            return txtErr;
        }

        static string ExtractTextPart(HtmlNode ulNode)
        {
            if (ulNode == null)
            {
                return null;
            }

            // Reads the second child, which must be an li, and needs more than two children. A ul
            // holding whitespace, li, whitespace has three children, so its li text is returned
            // after GenOrmExport.ImproveString.
            if (ulNode.ChildNodes.Count > 2 && ulNode.ChildNodes[1].Name == "li")
            {
                return GenOrmExport.ImproveString(ulNode.ChildNodes[1].InnerText);
            }

            return null;
        }
    }
}
