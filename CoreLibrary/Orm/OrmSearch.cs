/*
 * Finds the job and request identifiers of a quote in worklist HTML, matching by quote number, car
 * registration or claim number. A lookup scans a page the caller already loaded and can fall back
 * to posting a filtered search to the worklist URL with the session cookies, parsing the reply the
 * same way. A match needs exactly one element whose text starts with the token. The identifiers
 * come from the onclick call on that element's parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLibrary.ShiftOrm;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace CoreLibrary.Orm
{
    public class OrmSearch
    {
        /// <summary>
        /// Tries all three tokens against the given page before any network call, then repeats the
        /// order quote, registration, claim against the server. Empty strings skip a token, but
        /// null is not skipped and fails when upper-cased. The final error names quoteNum, or
        /// carReg when quoteNum is empty.
        /// </summary>
        public static async Task<OrmSearchOut> Search(string workListPage, string quoteNum, string carReg, string claimNum, CookieContainer cookies)
        {
            if (quoteNum != "")
            {
                var resWorklist = ParseWorkPage(workListPage, quoteNum);
                if (resWorklist.Success)
                    return resWorklist;
            }
            if (carReg != "")
            {
                var resWorklist = ParseWorkPage(workListPage, carReg);
                if (resWorklist.Success)
                    return resWorklist;
            }
            if (claimNum != "")
            {
                var resWorklist = ParseWorkPage(workListPage, claimNum);
                if (resWorklist.Success)
                    return resWorklist;
            }
            if (quoteNum != "")
            {
                var resServer = await SearchQuote(quoteNum, OrmSearchType.QuoteNum, cookies);
                if (resServer.Success)
                    return resServer;
            }
            if (carReg != "")
            {
                var resServer = await SearchQuote(carReg, OrmSearchType.CarReg, cookies);
                if (resServer.Success)
                    return resServer;
            }
            if (claimNum != "")
            {
                var resServer = await SearchQuote(claimNum, OrmSearchType.ClaimNum, cookies);
                if (resServer.Success)
                    return resServer;
            }
            var searchToken = quoteNum != "" ? quoteNum : carReg;
            throw new DataException("Quote wasn't found for: " + searchToken);

        }

        /// <summary>
        /// Handles one token at a time in the order quote, claim, registration, trying the page and
        /// then the server before moving on. A server hit on the quote therefore wins over a page
        /// hit on the claim. searchToken holds the last token sent to the server for the error
        /// message.
        /// </summary>
        public static async Task<OrmSearchOut> SearchIBody(string workListPage, string quoteNum, string carReg, string claimNum, CookieContainer cookies)
        {
            var searchToken = quoteNum;
            if (quoteNum!="")
            {
                var res = ParseWorkPage(workListPage, quoteNum);
                if(res.Success)
                    return res;
                res = await SearchQuote(quoteNum, OrmSearchType.QuoteNum, cookies);
                if(res.Success)
                    return res;
            }
            if (claimNum != "")
            {
                var res = ParseWorkPage(workListPage, claimNum);
                if (res.Success)
                    return res;
                searchToken = claimNum;
                res = await SearchQuote(claimNum, OrmSearchType.ClaimNum, cookies);
                if (res.Success)
                    return res;
            }
            if (carReg != "")
            {
                var res = ParseWorkPage(workListPage, carReg);
                if (res.Success)
                    return res;
                searchToken = carReg;
                res = await SearchQuote(carReg, OrmSearchType.CarReg, cookies);
                if (res.Success)
                    return res;
            }
            throw new DataException("Quote wasn't found for: " + searchToken);
        }

        
        private static async Task<OrmSearchOut> SearchQuote(string searchToken, OrmSearchType searchType, CookieContainer cookies)
        {
            // Same normalization as ParseWorkPage, so the posted criterion and the later match use
            // identical text.
            searchToken = searchToken.ToUpperInvariant().Trim();
            var postData = new Dictionary<string, string>
            {
                { "showCriteria", "" },
                { "searchType", "" },
                { "quoteStatus", "" },
                { "claimNo", "" },
                { "rego", "" },
                { "quoteId", "" },
                { "customerName", "" },
                { "brandCode", "" },
                { "cmdSearch", "Filter" }, 
                { "searchOrderBy", "" }, 
                { "searchDirection", "sortAsc" }
            };

            // Only one criterion field is filled. Any type other than QuoteNum or CarReg, JobId
            // included, goes into claimNo.
            if (searchType == OrmSearchType.QuoteNum)
                postData["quoteId"] = searchToken;
            else if (searchType == OrmSearchType.CarReg)
                postData["rego"] = searchToken;
            else
                postData["claimNo"] = searchToken;

            var httpParams = new HttpParams
            {
                Cookie = cookies,
                Data = NetworkToolsAsync.DictionaryToUrl(postData),
                IsJson = false,
                Url = OrmAuth.WorkListUrl,
                UserAgent = OrmAuth.UserAgent,
                UseTls = true,
            };

            var httpReturn = await NetworkToolsAsync.HttpRequestEx(httpParams);
            // The reply is parsed under the same single-match rule as the caller's page.
            return ParseWorkPage(httpReturn.Body, searchToken);
        }

        public static OrmSearchOut ParseWorkPage(string workListPage, string searchToken)
        {
            searchToken = searchToken.ToUpperInvariant().Trim();

            var res = new OrmSearchOut();
            // Throwing rather than returning an unsuccessful result stops the callers' fallback
            // chains instead of moving on to the next token.
            if (searchToken == "000")
                throw new DataException("Quote '000' doesn't exist");

            var doc = Utils.LoadOrmPage(workListPage);

            var workList = doc.DocumentNode.SelectSingleNode("//*[@id='worklist1']");
            if (workList == null)
            {
                res.ErrorDesc = "Quote wasn't found for: " + searchToken;
                res.Success = false;
                return res;
            }

            // XPath contains is case-sensitive, so the page must hold the token in upper case. The
            // later StartsWith check ignores case.
            var xpath = "//text()[contains(., '" + searchToken + "')]/..";
            var nodes = workList.SelectNodes(xpath);
            var node = SelectRightNode(nodes, searchToken);
            if (node == null)
            {
                res.ErrorDesc = "Quote wasn't found for: " + searchToken;
                res.Success = false;
                return res;
            }
            string jobId, reqId;
            ExtractJobReqId(node, out jobId, out reqId);
            res.JobId = jobId;
            res.ReqId = reqId;
            return res;
        }

        /// <summary>
        /// For token AB12, the texts AB12 and AB123 both start with it, so there are two candidates
        /// and the result is null. XAB12 only contains the token and is dropped. Tabs and line
        /// breaks are stripped before comparing.
        /// </summary>
        private static HtmlNode SelectRightNode(HtmlNodeCollection nodes, string searchToken)
        {
            if (nodes == null)
                return null;
            if (nodes.Count == 0)
                return null;
            searchToken = searchToken.ToLowerInvariant();
            var res = new List<HtmlNode>();
            foreach (var node in nodes)
            {
                var text = node.InnerText.Replace("\t", "").Replace("\n", "").Replace("\r", "").ToLowerInvariant();
                if (text.StartsWith(searchToken))
                {
                    res.Add(node);
                }
            }
            if (res.Count != 1)
                return null;
            return res.First();
        }

        private static void ExtractJobReqId(HtmlNode node, out string jobId, out string reqId)
        {
            var parent = node.ParentNode;
            // The identifiers sit on the parent of the matched element, not on the element itself.
            if (parent.Attributes["onclick"] == null)
            {
                throw new Exception("Onclick element not found. Please contact support.");
            }
            var onclickVal = parent.Attributes["onclick"].Value;
            if (onclickVal == null)
            {
                throw new Exception("onWorklistItemClick item not found!");
            }
            // onWorklistItemClick(123, 456) becomes 123,456 after the prefix, spaces and closing
            // parenthesis are removed, giving jobId 123 and reqId 456. Any count of parts other
            // than two throws.
            onclickVal = onclickVal.Replace("onWorklistItemClick(", "").Replace(" ", "").Replace(")", "");
            var onclickArgs = onclickVal.Split(',');
            if (onclickArgs.Length != 2)
            {
                throw new Exception("Bad worklist onclick parameters: " + onclickVal);
            }
            jobId = onclickArgs[0];
            reqId = onclickArgs[1];
        }
    }

    public enum OrmSearchType
    {
        QuoteNum, CarReg, ClaimNum, JobId
    }

    public class OrmFields
    {
        public string OrmJobId;

        public string ClaimNo;
        public string ClaimSystem;
        public string OurClient;
        public string CycleNo;
        public string RegO;
        public string PropNum;
    }
}
