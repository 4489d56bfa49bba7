#!/usr/bin/env python3
# Stand-in for the micro-service gateway (WdGatewayUrl): issues access tokens
# (/IdentityServer/connect/token) and sends and checks SMS codes (/SMSAPI/PhoneSms/SendSmsCode,
# /SMSAPI/PhoneSms/CheckPhoneCode) for a bearer token it issued. A code is six digits, kept five
# minutes per phone and SMS type, written to the outbox file and good for one check.
#   gateway.py PORT OUTBOX
import json, random, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

PORT, OUTBOX = int(sys.argv[1]), sys.argv[2]
tokens, codes, lock = set(), {}, threading.Lock()


def result(ok, message, code=0):
    return {"IsSucceed": ok, "Message": message, "ErrorCode": 0 if ok else code or 400}


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        if self.path == "/IdentityServer/connect/token":
            form = {k.lower(): v[0] for k, v in parse_qs(body).items()}
            if not form.get("account") or not form.get("client_id"):
                return self.reply({"error": "invalid_client"})
            token = secrets.token_hex(16)
            with lock:
                tokens.add(token)
            return self.reply({"access_token": token, "expires_in": 1800, "token_type": "Bearer"})
        auth = self.headers.get("Authorization", "")
        with lock:
            known = auth.startswith("Bearer ") and auth[7:] in tokens
        if not known:
            return self.reply(result(False, "Unauthorized Unauthorized", 500))
        data = json.loads(body or "{}")
        phone, key = data.get("Phone") or "", (data.get("Phone"), data.get("SmsType"))
        if self.path == "/SMSAPI/PhoneSms/SendSmsCode":
            if not phone:
                return self.reply(result(False, "手机号不能为空"))
            code = "%06d" % random.randint(0, 999999)
            with lock:
                codes[key] = (code, time.time() + 300)
                with open(OUTBOX, "a", encoding="utf-8") as f:
                    f.write("%s\t%s\tGateway%s\t%s\n" % (time.strftime("%Y-%m-%d %H:%M:%S"), phone, data.get("SmsType"), code))
            return self.reply(result(True, "发送成功"))
        if self.path == "/SMSAPI/PhoneSms/CheckPhoneCode":
            with lock:
                sent = codes.get(key)
                ok = sent is not None and sent[1] > time.time() and sent[0] == data.get("Code")
                if ok:
                    del codes[key]
            return self.reply(result(True, "验证成功") if ok else result(False, "验证码错误或已过期"))
        self.send_error(404)

    def reply(self, obj):
        out = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (time.strftime("%H:%M:%S"), fmt % args))


ThreadingHTTPServer(("127.0.0.1", PORT), Gateway).serve_forever()
