// SMS codes of the stand-ins: a code is generated, stored with an expiry, "sent" by appending a line
// to the outbox file (App_Data/sms-outbox.txt under the site, or the path the gateway stand-in is given), and
// checked once.
using System;
using System.Collections.Generic;
using System.IO;

namespace Stubs
{
    public static class SmsOutbox
    {
        static readonly Dictionary<string, (string Code, DateTime Expiry)> codes = new Dictionary<string, (string, DateTime)>();
        static readonly Random random = new Random();
        public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(5);

        static string path;

        /// <summary>Set by a process outside the site (the gateway stand-in) to write to the site's outbox.</summary>
        public static string Path
        {
            get => path ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(LogFile.Path), "sms-outbox.txt");
            set => path = value;
        }

        /// <summary>Makes a six-digit code for the phone and purpose, stores it and writes it to the outbox.</summary>
        public static string Send(string phone, string purpose)
        {
            string code;
            lock (codes)
            {
                code = random.Next(100000, 1000000).ToString();
                codes[phone + "|" + purpose] = (code, DateTime.Now.Add(Lifetime));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                File.AppendAllText(Path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{phone}\t{purpose}\t{code}{Environment.NewLine}");
            }
            return code;
        }

        /// <summary>True when the code is the last one sent for the phone and purpose and has not expired; a right code is used up.</summary>
        public static bool Check(string phone, string purpose, string code)
        {
            lock (codes)
            {
                var key = phone + "|" + purpose;
                if (!codes.TryGetValue(key, out var sent) || sent.Expiry < DateTime.Now || sent.Code != code) return false;
                codes.Remove(key);
                return true;
            }
        }
    }
}
