#!/usr/bin/env python3
# Stand-in for the mapping community website: serves the files under stubs/www by the path of the
# requested URL, on 127.0.0.1 at the port given as the first argument. errorChecker reaches it as its
# HTTP proxy (http_proxy=http://127.0.0.1:PORT) and asks for https through it with CONNECT; the stand-in
# answers over TLS with the key and certificate in the PEM file given as the second argument, which
# Mono must trust (cert-sync --user).
import http.server, os, ssl, sys, urllib.parse

class Handler(http.server.SimpleHTTPRequestHandler):
	def translate_path(self, path):
		return super().translate_path(urllib.parse.urlsplit(path).path)

	def do_CONNECT(self):
		self.send_response(200)
		self.end_headers()
		Handler(tls.wrap_socket(self.connection, server_side=True), self.client_address, self.server)
		self.close_connection = True

tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(sys.argv[2])
os.chdir(os.path.join(os.path.dirname(os.path.abspath(__file__)), "www"))
http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
