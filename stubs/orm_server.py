#!/usr/bin/env python3
"""Stand-in for the insurer's ORM web portal, which cannot be had here.

It listens on 127.0.0.1, holds the quotes of a JSON data file and one account, and answers the pages that
CoreLibrary's ORM client asks for: the log-in form, the worklist and its filter, quote details (items) and
the add-item POST, claim overview (unlock), preferences, and the photo upload form. What changes (added
items, locks, preferences) it writes to DATA.state.json beside the data file.

    python3 stubs/orm_server.py --port 8710 --data quotes.json --user USER --password PASSWORD

A quote in the data file: {"job", "req", "quote", "rego", "claim", "onWorklist", "locked", "final", "seq",
"items": [{"type": "Repair", "name", "status": ""|"Added"|"Deleted", "auth": ""|"Authorised", "comments",
"hours", "total", "authHours", "authTotal", "units", "authUnits", "qty", "price", "authQty", "authPrice"}]}
"""
import argparse
import html
import json
import secrets
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

LOGIN_TEXT = "The resource you are trying to access requires you to login."
TYPE_NAMES = {"RequestRepair": "Remove &amp; Refit", "Repair": "Repair", "Mechanical": "Mechanical",
              "Paint": "Paint Standard", "PaintBlend": "Paint Blend", "PaintPearl": "Paint 3 Layer Pearl",
              "PaintOther": "Paint Other", "Parts": "Parts", "Misc": "Misc", "Towing": "Towing"}
CATEGORIES = {"332": "RequestRepair", "333": "Repair", "338": "Mechanical", "335": "Parts", "336": "Misc"}
PAINTS = {"344": "Paint", "345": "PaintPearl", "346": "PaintBlend", "347": "PaintOther"}
SEQ_FIELD = "net.iaglimited.ormcore.taglib.RequestSequenceErrorsUtil"


def num(value):
    return "%.2f" % float(value or 0)


def row(cells, attrs=""):
    return "<tr%s>%s\n</tr>\n" % (attrs, "".join("\n" + c for c in cells))


def item_row(item):
    kind, auth, added = item["type"], item.get("auth", ""), item.get("status") == "Added"
    c = [""] * 17
    c[1] = '<div title="%s">%s</div>' % (html.escape(item["name"]), html.escape(item["name"]))
    c[2] = item.get("status", "")
    comments = html.escape(item.get("comments", ""))
    g = item.get
    if kind in ("RequestRepair", "Repair", "Mechanical"):
        if added:
            c[5], c[7] = num(g("hours")), "$" + num(g("total"))
        else:
            c[3], c[5] = num(g("hours")), "$" + num(g("total"))
            c[11 if not auth else (15 if kind == "Mechanical" else 16)] = comments
            if auth:
                c[9], c[10], c[12] = auth, num(g("authHours")), "$" + num(g("authTotal"))
    elif kind.startswith("Paint"):
        c[5] = num(g("units")) if added else ("$" + num(g("total")) if kind == "PaintOther" else "")
        if not added:
            c[3] = num(g("units"))
            c[16 if auth else 11] = comments
            if auth:
                c[9], c[10] = auth, num(g("authUnits"))
    elif kind == "Parts":
        if added:
            c[5], c[6] = num(g("qty")), "$" + num(g("price"))
        else:
            c[3], c[4] = num(g("qty")), "$" + num(g("price"))
            c[15 if auth else 10] = comments
            if auth:
                c[9], c[10], c[11] = auth, num(g("authQty")), "$" + num(g("authPrice"))
    else:
        if added:
            c[6] = "$" + num(g("price"))
        else:
            c[4] = "$" + num(g("price"))
            c[13 if auth else 9] = comments
            if auth:
                c[8], c[10] = auth, "$" + num(g("authPrice"))
    cells = ['<td onclick="selectItem(this); return false;"></td>'] + ["<td>%s</td>" % v for v in c[1:]]
    return row(cells)


def items_page(quote, error=""):
    if not quote["items"]:
        body = "<p>Click Add Item to add quote items</p>"
    else:
        rows = [row(["<th>Item</th>", "<th>Description</th>", "<th>Status</th>", "<th>Units</th>"])]
        for kind in TYPE_NAMES:
            items = [i for i in quote["items"] if i["type"] == kind]
            if items:
                rows.append(row(["<th></th>", "<th>%s</th>" % TYPE_NAMES[kind], "<th></th>", "<th></th>"]))
                rows.extend(item_row(i) for i in items)
                rows.append(row(['<td class="listTotal">Total</td>', "<td></td>", "<td></td>", "<td></td>"]))
        body = '<table id="quotedetailslist">\n%s</table>' % "".join(rows)
    errors = '<ul id="generalErrorsUl">\n<li>%s</li>\n</ul>' % html.escape(error) if error else ""
    return ('<html><body>%s<form method="post" action="quoteDetails.do">\n<input type="hidden" name="%s" value="%d"/>\n'
            '</form>\n%s</body></html>' % (errors, SEQ_FIELD, quote["seq"], body))


def worklist_page(quotes):
    rows = "".join(row(["<td>%s</td>" % html.escape(q[k]) for k in ("quote", "rego", "claim")],
                       ' onclick="onWorklistItemClick(%s, %s)"' % (q["job"], q["req"])) for q in quotes)
    return '<html><body><table id="worklist1">\n%s</table></body></html>' % rows


def new_item(f):
    cat = f.get("showCategory", "")
    kind = PAINTS.get(f.get("itemRepairSubCategoryCodeId", ""), "Paint") if cat == "334" else CATEGORIES.get(cat)
    units = float(f.get("itemNumUnits") or 0)
    value = float(f.get("itemUnitValue") or 0)
    item = {"type": kind, "name": f.get("itemDescription", ""), "status": "", "auth": "",
            "comments": f.get("itemComment", ""), "area": f.get("selectedArea", "")}
    if kind in ("RequestRepair", "Repair", "Mechanical"):
        item.update(hours=units, rate=value, total=units * value)
    elif kind and kind.startswith("Paint"):
        item.update(units=units, total=units * float(f.get("itemUnitValueOverride") or 0))
    elif kind == "Parts":
        item.update(qty=units, price=value, source=f.get("itemPartSource", ""))
    else:
        item.update(price=value)
    return item


class Handler(BaseHTTPRequestHandler):
    lock = threading.Lock()
    sessions = set()

    def log_message(self, fmt, *args):
        pass

    def reply(self, text, cookie=None):
        data = text.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        if cookie:
            self.send_header("Set-Cookie", "PD-S-SESSION-ID=%s; Path=/" % cookie)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def logged_in(self):
        cookies = self.headers.get("Cookie", "")
        return any(c.strip() == "PD-S-SESSION-ID=" + s for s in self.sessions for c in cookies.split(";"))

    def find(self, f):
        return next((q for q in self.data["quotes"] if q["job"] == f.get("workNumber") and q["req"] == f.get("r4qId")), None)

    def do_GET(self):
        self.handle_page({k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}, False)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        self.handle_page({k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}, True)

    def handle_page(self, f, post):
        path = urlparse(self.path).path
        with self.lock:
            if path == "/pkmslogin.form" and post:
                if (f.get("username"), f.get("PASSWORD")) != (self.user, self.password):
                    return self.reply("<html><body><p>%s</p><p>Login failed.</p></body></html>" % LOGIN_TEXT)
                token = secrets.token_hex(8)
                self.sessions.add(token)
                return self.reply("<html><body>Welcome</body></html>", token)
            if not self.logged_in():
                return self.reply("<html><body><p>%s</p><form action='/pkmslogin.form'></form></body></html>" % LOGIN_TEXT)
            if path == "/orm/ormweb/repairer/worklist.do":
                quotes = [q for q in self.data["quotes"] if q.get("onWorklist")]
                if post:
                    crit = [(k, f.get(n, "").upper()) for k, n in (("quote", "quoteId"), ("rego", "rego"), ("claim", "claimNo"))]
                    quotes = [q for q in self.data["quotes"] if all(q[k].upper() == v for k, v in crit if v)]
                return self.reply(worklist_page(quotes))
            if path == "/orm/ormweb/myPreferences.do":
                prefs = self.data.setdefault("preferences", {"tableItemTextMaxLength": "60", "addItemFunctionId": "2"})
                if post:
                    prefs.update(f)
                    self.save()
                options = "".join('<option value="%s"%s>%s</option>' % (v, ' selected="selected"' if v == prefs["addItemFunctionId"] else "", n)
                                  for v, n in (("1", "Single"), ("2", "Many")))
                return self.reply(
                    '<html><body><form method="post" action="myPreferences.do">\n'
                    '<input type="submit" name="cmdUpdateCompanyList" value="Update"/>\n<input type="submit" name="cmdWorklistDelete" value="Delete"/>\n'
                    '<input type="submit" name="cmdSave" value="Save"/>\n<input type="hidden" name="worklistAreaId" value="312"/>\n'
                    '<input type="text" name="tableItemTextMaxLength" value="%s"/>\n<select id="addItemFunctionId" name="addItemFunctionId">%s</select>\n'
                    '</form></body></html>' % (html.escape(prefs["tableItemTextMaxLength"]), options))
            quote = self.find(f)
            if quote is None:
                return self.reply('<html><body><ul id="generalErrorsUl">\n<li>Quote not found</li>\n</ul></body></html>')
            if path == "/orm/ormweb/repairer/claimOverview.do":
                quote["locked"] = False
                quote["unlocks"] = quote.get("unlocks", 0) + 1
                self.save()
                return self.reply("<html><body>Claim overview %s</body></html>" % html.escape(quote["claim"]))
            if path == "/orm/ormweb/repairer/documentUpload.do":
                values = [quote["claim"], "CLM", "AMI", "1", quote["rego"], "1", "1024", quote["job"]]
                names = ["claimNo", "claimSystem", "ourClient", "cycleNo", "rego", "propertyNo", "m", "ormJobId"]
                inputs = "".join('\n<input type="hidden" name="%s" value="%s"/>' % (n, html.escape(v)) for n, v in zip(names, values))
                return self.reply('<html><body><form method="post" enctype="multipart/form-data">%s\n</form></body></html>' % inputs)
            if path == "/orm/ormweb/repairer/quoteDetails.do":
                if post:
                    return self.reply(items_page(quote, self.add_item(quote, f)))
                return self.reply(items_page(quote))
        self.reply("<html><body>Not found</body></html>")

    def add_item(self, quote, f):
        if quote.get("locked"):
            return "Claim %s: user ASSESSOR1 has had this item locked since 09:00" % quote["claim"]
        if quote.get("final"):
            return "This item is in a final state. To remove this item contact the assessor."
        if f.get(SEQ_FIELD) != str(quote["seq"]):
            return "A request sequencing error has occurred."
        if not f.get("selectedArea"):
            return "Orientation must be entered"
        item = new_item(f)
        if item["type"] is None or not item["name"]:
            return "Item description and category must be entered"
        if item["type"] == "Parts" and item["qty"] != int(item["qty"]):
            return "Quantity must be a whole number"
        quote["items"].append(item)
        quote["seq"] += 1
        self.save()
        return ""

    def save(self):
        with open(self.state_file, "w", encoding="utf-8") as out:
            json.dump(self.data, out, indent=1)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--data", required=True)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    args = parser.parse_args()
    with open(args.data, encoding="utf-8") as f:
        Handler.data = json.load(f)
    Handler.state_file = args.data + ".state.json"
    Handler.user, Handler.password = args.user, args.password
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("ORM stand-in on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
