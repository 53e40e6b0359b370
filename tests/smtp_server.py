#!/usr/bin/python3
"""The test run's mail server for Tools.SendMail: SMTP on 127.0.0.1:587 that refuses mail until the client has
switched to TLS with STARTTLS and logged in with USER and PASSWORD, and keeps each message in the Maildir MAILDIR.
It accepts TLS 1.0 too, the only version that Mono 6.8's SmtpClient offers after STARTTLS.
Usage: smtp_server.py MAILDIR CERT KEY USER PASSWORD
"""
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

maildir, cert, key, user, password = sys.argv[1:6]
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT@SECLEVEL=0")


def login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=(auth_data.login, auth_data.password) == (user.encode(), password.encode()))


Controller(Mailbox(maildir), hostname="127.0.0.1", port=587, tls_context=context, require_starttls=True,
           authenticator=login).start()
threading.Event().wait()
