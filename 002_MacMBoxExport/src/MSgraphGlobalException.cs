using System;

namespace MacMBoxExport
{
    // A failed Graph call: cdl the code, ap the account, exmsg the failure text (also its Message).
    public class MSgraphGlobalException : Exception
    {
        public int cdl;
        public string ap;
        public string exmsg;

        public override string Message
        {
            get { return exmsg ?? base.Message; }
        }
    }
}
