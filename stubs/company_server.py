#!/usr/bin/env python3
"""Stand-in for the DorneRen company server, which cannot be had here.

It listens on 127.0.0.1 and answers what the Importer and CoreLibrary ask, computed from a data folder:
  estimates.json  a list of estimates: Id, Account, Photos (file names in photos/), CarReg, JobNum,
                  MetaData, Notes, Country, VehicleData
  cars.json       car data by registration (what GetCarJamData answers)
  photos/         the photo files that the estimates name
What it is told (processed estimates, job numbers, received logs) it keeps in state.json in the same folder.
The licence request is always refused.

    python3 stubs/company_server.py --port 8700 --data DATA_FOLDER
"""
import argparse
import json
import os
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

LICENCE_REFUSAL = "Licence refused: this server grants no licences"


class Store:
    def __init__(self, folder):
        self.folder = folder
        self.lock = threading.Lock()
        self.estimates = self._load("estimates.json", [])
        self.cars = {k.upper(): v for k, v in self._load("cars.json", {}).items()}
        self.state = self._load("state.json", {"processed": {}, "jobNums": {}, "logs": []})

    def _load(self, name, default):
        path = os.path.join(self.folder, name)
        if not os.path.exists(path):
            return default
        with open(path, encoding="utf-8") as f:
            return json.load(f)

    def save(self):
        path = os.path.join(self.folder, "state.json")
        with open(path + ".tmp", "w", encoding="utf-8") as f:
            json.dump(self.state, f, indent=1)
        os.replace(path + ".tmp", path)

    def unread(self, account):
        return [e for e in self.estimates
                if e.get("Account") == account and not self.state["processed"].get(str(e["Id"]))]

    def find(self, est_id):
        return next((e for e in self.estimates if str(e["Id"]) == str(est_id)), None)


class Handler(BaseHTTPRequestHandler):
    store = None

    def log_message(self, fmt, *args):
        pass

    def reply(self, code, body, content_type="application/json"):
        data = body if isinstance(body, bytes) else body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def json(self, obj, code=200):
        self.reply(code, json.dumps(obj))

    def do_GET(self):
        store = self.store
        if self.path.startswith("/importer/has-unread/"):
            account = self.path[len("/importer/has-unread/"):]
            return self.reply(200, str(len(store.unread(account))), "text/plain")
        if self.path.startswith("/photos/"):
            name = os.path.basename(self.path[len("/photos/"):])
            path = os.path.join(store.folder, "photos", name)
            if os.path.isfile(path):
                with open(path, "rb") as f:
                    return self.reply(200, f.read(), "application/octet-stream")
        return self.json({"error": "Not found: " + self.path}, 404)

    def do_POST(self):
        store = self.store
        length = int(self.headers.get("Content-Length") or 0)
        try:
            req = json.loads(self.rfile.read(length).decode("utf-8") or "{}")
        except ValueError:
            return self.json({"error": "Request is not JSON"}, 400)
        method = self.path.strip("/")
        with store.lock:
            if method == "receive-logs":
                store.state["logs"].append(req)
                store.save()
                return self.json({"result": "ok"})
            if method == "license-update":
                return self.json({"error": LICENCE_REFUSAL})
            if method == "get-importer-data":
                base = "http://%s/photos/" % self.headers.get("Host")
                result = []
                for e in store.unread(req.get("accountCode")):
                    est = {k: v for k, v in e.items() if k not in ("Account", "Photos")}
                    est["PhotoUrls"] = [base + p for p in e.get("Photos", [])]
                    result.append(est)
                return self.json(result)
            if method == "set-importer-processed":
                if store.find(req.get("estId")) is None:
                    return self.json({"error": "Estimate not found: %s" % req.get("estId")})
                store.state["processed"][str(req["estId"])] = bool(req.get("isProcessed"))
                store.save()
                return self.json({"result": "ok"})
            if method == "update-job-num":
                est = store.find(req.get("recordId"))
                if est is None:
                    return self.json({"error": "Record not found: %s" % req.get("recordId")})
                est["JobNum"] = req.get("jobId")
                store.state["jobNums"][str(req["recordId"])] = req.get("jobId")
                store.save()
                return self.json({"result": "ok"})
            if method == "api":
                if req.get("request") != "GetCarJamData":
                    return self.json({"error": "Unknown request: %s" % req.get("request")})
                car = store.cars.get(str(req.get("regNumber", "")).upper())
                if car is None:
                    return self.json({"error": "No car data for %s" % req.get("regNumber")})
                return self.json(car)
        return self.json({"error": "Unknown method: " + method}, 404)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--data", required=True)
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    Handler.store = Store(args.data)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("company server stand-in on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
