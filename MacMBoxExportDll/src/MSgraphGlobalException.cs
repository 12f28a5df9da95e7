using System;

namespace MacMBoxExport
{
    // A failed Graph call: its code, the account, and exmsg the failure text (also its Message).
    public class MSgraphGlobalException : Exception
    {
        public int code;
        public string account;
        public string exmsg;

        public override string Message
        {
            get { return exmsg ?? base.Message; }
        }
    }
}
