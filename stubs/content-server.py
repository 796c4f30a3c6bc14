#!/usr/bin/env python3
# Stand-in for the game's content server (not the real one): a plain static HTTPS file server that
# serves stubs/content for every host name the launcher asks for, on 127.0.0.1:443. At its first
# start it makes a self-signed certificate (stubs/cert.pem) for those names with openssl.
import http.server, os, ssl, subprocess, sys

HERE = os.path.dirname(os.path.abspath(__file__))
HOSTS = ["cdn.client-host.example", "addons.example", "cdn.game-updates.example"]
CERT, KEY = os.path.join(HERE, "cert.pem"), os.path.join(HERE, "key.pem")

if not os.path.exists(CERT):
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                    "-keyout", KEY, "-out", CERT, "-subj", "/CN=" + HOSTS[0],
                    "-addext", "subjectAltName=" + ",".join("DNS:" + h for h in HOSTS)], check=True)

handler = lambda *a: http.server.SimpleHTTPRequestHandler(*a, directory=os.path.join(HERE, "content"))
server = http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 443), handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(CERT, KEY)
server.socket = context.wrap_socket(server.socket, server_side=True)
print("Serving stubs/content over HTTPS on 127.0.0.1:%d" % server.server_address[1], flush=True)
server.serve_forever()
