namespace MacMBoxExport
{
    // Attachment upload counters written to the error log.
    public static class LogAttachments
    {
        // The retry sleep of the last attachment upload, as logged.
        public static int retrySleep;
    }
}
