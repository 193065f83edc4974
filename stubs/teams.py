#!/usr/bin/env python3
"""Stand-in for a Microsoft Teams incoming webhook, which this machine cannot reach: takes the
message cards posted to http://127.0.0.1:PORT/ and prints each one (title, text, facts).
Usage: python3 teams.py PORT"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Webhook(BaseHTTPRequestHandler):
    def do_POST(self):
        card = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        print(f"Teams stand-in received a card: {card['title']}\n{card['text']}")
        for section in card.get("sections", []):
            for fact in section["facts"]:
                print(f"{fact['name']}: {fact['value']}")
        print("(end of card)", flush=True)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"1")

    def log_message(self, *args):
        pass  # the card printed says it all


HTTPServer(("127.0.0.1", int(sys.argv[1])), Webhook).serve_forever()
