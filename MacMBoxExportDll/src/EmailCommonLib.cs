namespace MacMBoxExport
{
    public static class EmailCommonLib
    {
        // The folder name of the MBOX being exported (ConstantsDll.iFileCount); empty when there is none.
        public static string GetMBoxRootFolder()
        {
            int index = ConstantsDll.iFileCount;
            return index >= 0 && index < ConstantsDll.inputListFin.Count ? MboxFolderMapping.MboxFolderName(ConstantsDll.inputListFin[index]) : string.Empty;
        }
    }
}
