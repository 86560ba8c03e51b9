/*
 * Automates a web portal session over a shared CookieContainer: scrapes hidden upload form fields,
 * builds the multipart field list that posts photos and PDFs, opens a claim overview and then the
 * worklist, rewrites the user preferences form, and fetches a quote details page. ParseUploadPage
 * reads the values that CreateFormData later sends back, so the two must keep the same field set.
 * Every request goes through NetworkToolsAsync with OrmAuth.UserAgent and TLS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HtmlAgilityPack;
using CoreLibrary.ShiftOrm;

namespace CoreLibrary.Orm
{
    public class OrmFuncs
    {
        public static OrmFields ParseUploadPage(string uploadPage)
        {
            OrmFields fields = new OrmFields();
            var doc = Utils.LoadOrmPage(uploadPage);
            // Fields are taken by position among the direct input children of the first form, so a
            // change in the page's input order silently swaps values; index 6 is skipped.
            var nodes = doc.DocumentNode.SelectNodes("//form")[0]
                .Elements("input");
            if (nodes.Count() < 8)
                throw new Exception("Number of form elements in input form is too small!");
            fields.ClaimNo = nodes.ElementAt(0).Attributes["value"].Value;
            fields.ClaimSystem = nodes.ElementAt(1).Attributes["value"].Value;
            fields.OurClient = nodes.ElementAt(2).Attributes["value"].Value;
            fields.CycleNo = nodes.ElementAt(3).Attributes["value"].Value;
            fields.RegO = nodes.ElementAt(4).Attributes["value"].Value;
            fields.PropNum = nodes.ElementAt(5).Attributes["value"].Value;
            fields.OrmJobId = nodes.ElementAt(7).Attributes["value"].Value;
            return fields;
        }

        public static List<PostParam> CreateFormData(List<Photo> photos, OrmFields fields)
        {
            // The "m" value is fixed rather than scraped, unlike the other seven fields, which
            // come from ParseUploadPage.
            var list = new List<PostParam>
                           {
                               new PostParam("claimNo", fields.ClaimNo),
                               new PostParam("claimSystem", fields.ClaimSystem),
                               new PostParam("ourClient", fields.OurClient),
                               new PostParam("cycleNo", fields.CycleNo),
                               new PostParam("rego", fields.RegO),
                               new PostParam("propertyNo", fields.PropNum),
                               new PostParam("m", "1024"),
                               new PostParam("ormJobId", fields.OrmJobId),
                           };
            // Each file adds three entries after the eight fixed ones, so two photos give 8 + 2*3
            // = 14 parameters, all indexed by the photo's list position.
            for (int i = 0; i < photos.Count; i++)
            {
                var data = photos[i].Data.ToArray();
                var key = "docs[" + i + "]";
                var mediaType = "image/jpeg";
                // The extension check ignores case, so "scan.PDF" is sent as application/pdf; any
                // other extension, including .png, is labelled image/jpeg.
                if (Path.GetExtension(photos[i].FileName).ToLower() == ".pdf")
                    mediaType = "application/pdf";

                list.Add(new PostParam(key, new FileParameter(data, photos[i].FileName, mediaType)));
                list.Add(new PostParam("docman[" + i + "]", "true"));
                list.Add(new PostParam("partstrader[" + i + "]", "true"));
            }
            return list;
        }

        public static async Task DoUnlock(string jobId, string reqId, CookieContainer cookies)
        {
            var str = OrmSite.Url + "/orm/ormweb/repairer/claimOverview.do?selectedMenuItem=0&workNumber={0}&r4qId={1}";
            str = String.Format(str, jobId, reqId);
            // The overview request runs before the worklist request, and both use the same
            // cookies, so the session's state after the first call carries into the second.
            await NetworkToolsAsync.HttpGet(str, cookies, OrmAuth.UserAgent, true);

            await NetworkToolsAsync.HttpGet(OrmAuth.WorkListUrl, cookies, OrmAuth.UserAgent, true);
        }

        public static async Task SetHtmlForm(CookieContainer cookies)
        {
            var hReq = new HttpParams {
                Url = OrmSite.Url + "/orm/ormweb/myPreferences.do",
                Cookie = cookies,
                MethodHttp = HttpMethod.Get,
                UserAgent = OrmAuth.UserAgent,
                UseTls = true
            };
            var hRet = await NetworkToolsAsync.HttpRequestEx(hReq);
            var body = hRet.Body;
            // Only the local variable is replaced, so the preferences POST below uses the
            // container returned by this GET.
            cookies = hRet.Cookie;

            //Отключаю игноры
            HtmlNode.ElementsFlags.Remove("form");
            // HtmlAgilityPack treats form and option as empty elements by default, so their
            // children would not nest under them; the flags table is static, so this change
            // affects every later parse in the process.
            HtmlNode.ElementsFlags.Remove("option");

            var doc = new HtmlDocument();
            doc.LoadHtml(body);
            var nodeForms = doc.DocumentNode.SelectNodes("//form")[0];
            var nodes = nodeForms.SelectNodes(".//input");
            
            if (nodes.Count() < 5)
                throw new Exception("Number of form elements in input form is too small!");
            // The fifth input is taken by position and echoed back as tableItemTextMaxLength,
            // keeping that preference unchanged.
            var tblItTxtMaxLen = nodes.ElementAt(4).Attributes["value"].Value;

            string siteFuncId = null;
            var nodeOptions = doc.DocumentNode.SelectNodes("//select[@id='addItemFunctionId']//option");
            // If several options carry selected="selected", the last one wins; an option whose
            // selected attribute has any other value is ignored.
            foreach (var item in nodeOptions)
            {
                var attrSelected = item.Attributes["selected"];
                if (attrSelected != null && attrSelected.Value != null)
                {
                    if (attrSelected.Value == "selected")
                    {
                        var attrValue = item.Attributes["value"];
                        if (attrValue != null && !String.IsNullOrEmpty(attrValue.Value))
                            siteFuncId = attrValue.Value;
                        else
                            throw new Exception("Can't get 'Add Item' upload code. Case 1");
                    }
                }
            }
            if (siteFuncId == null)
                throw new Exception("Can't get 'Add Item' upload code. Case 2");

            var sb = new StringBuilder();
            // The other form values are fixed, so only the text length and the Add Item function
            // come from the current page; a page without a selected option stops at the Case 2
            // exception before anything is sent.
            sb.Append("cmdUpdateCompanyList=&cmdWorklistDelete=&cmdSave=Save&");
            sb.Append("tableItemTextMaxLength=").Append(tblItTxtMaxLen).Append("&");
            sb.Append("addItemFunctionId=").Append(siteFuncId).Append("&");
            sb.Append("fileUploadMethodId=821&worklistAreaId=312&selectedWorklistAreas=2");

            var hReq1 = new HttpParams
            {
                Url = OrmSite.Url + "/orm/ormweb/myPreferences.do",
                Cookie = cookies,
                Data = sb.ToString(),
                IsJson = false,
                UserAgent = OrmAuth.UserAgent,
                UseTls = true
            };
            await NetworkToolsAsync.HttpRequestEx(hReq1);
        }

        public static async Task<string> GetOrmItemsPage(string jobId, string reqId, CookieContainer cookies)
        {
            var str = OrmSite.Url + "/orm/ormweb/repairer/quoteDetails.do?workNumber={0}&r4qId={1}&selectedMenuItem=4";
            str = String.Format(str, jobId, reqId);
            // Only the body is returned; cookies set by the response are not passed back to the
            // caller.
            var ret = await NetworkToolsAsync.HttpGet(str, cookies, OrmAuth.UserAgent, true);
            return ret.Body;
        }
    }
}
