"""FTP test server for FtpServer.cs: ftpserver.py ROOT USER PASSWORD MODE (none|explicit|implicit).
Listens on a free loopback port, prints "PORT <n>" and serves until killed. FXP is allowed, over
TLS too (SSCN). The self-signed certificate is written beside ROOT."""
import logging
import os
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_DTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer


def make_cert(folder):
    from OpenSSL import crypto
    key = crypto.PKey()
    key.generate_key(crypto.TYPE_RSA, 2048)
    cert = crypto.X509()
    cert.get_subject().CN = "127.0.0.1"
    cert.set_serial_number(1)
    cert.gmtime_adj_notBefore(-60)
    cert.gmtime_adj_notAfter(86400)
    cert.set_issuer(cert.get_subject())
    cert.set_pubkey(key)
    cert.sign(key, "sha256")
    path = os.path.join(folder, "cert.pem")
    with open(path, "wb") as f:
        f.write(crypto.dump_privatekey(crypto.FILETYPE_PEM, key))
        f.write(crypto.dump_certificate(crypto.FILETYPE_PEM, cert))
    return path


class SSCNDTPHandler(TLS_DTPHandler):
    """Takes the TLS client's part on the data channel after SSCN ON (server-to-server TLS)."""

    def secure_connection(self, ssl_context):
        super().secure_connection(ssl_context)
        if self.cmd_channel.sscn and self._ssl_requested:
            self.socket.set_connect_state()


class TLSHandler(TLS_FTPHandler):
    dtp_handler = SSCNDTPHandler
    proto_cmds = dict(TLS_FTPHandler.proto_cmds,
                      SSCN=dict(perm=None, auth=True, arg=True, help="Syntax: SSCN <SP> ON|OFF"))
    sscn = False

    def ftp_SSCN(self, line):
        self.sscn = line.upper() == "ON"
        self.respond("200 SSCN:%s METHOD" % ("CLIENT" if self.sscn else "SERVER"))


class ImplicitTLSHandler(TLSHandler):
    """TLS from the first byte; the greeting follows the handshake."""

    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        TLS_FTPHandler.handle(self)


def main():
    root, user, password, mode = sys.argv[1:5]
    logging.basicConfig(level=logging.WARNING)
    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, root, perm="elradfmwMT")
    handler = {"none": FTPHandler, "explicit": TLSHandler, "implicit": ImplicitTLSHandler}[mode]
    if mode != "none":
        handler.certfile = make_cert(os.path.dirname(os.path.abspath(root)))
    handler.authorizer = authorizer
    handler.permit_foreign_addresses = True
    server = FTPServer(("127.0.0.1", 0), handler)
    print("PORT %d" % server.address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
