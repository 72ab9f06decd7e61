#!/usr/bin/env python3
# Stand-in for the mapping community website: serves the files under stubs/www by the path of the
# requested URL, on 127.0.0.1 at the port given as the first argument. errorChecker reaches it as its
# HTTP proxy (http_proxy=http://127.0.0.1:PORT), so the request line carries the absolute URL.
import http.server, os, sys, urllib.parse

class Handler(http.server.SimpleHTTPRequestHandler):
	def translate_path(self, path):
		return super().translate_path(urllib.parse.urlsplit(path).path)

os.chdir(os.path.join(os.path.dirname(os.path.abspath(__file__)), "www"))
http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
