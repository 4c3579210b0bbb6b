namespace MAMPLib.Utility.Pro
{
    /// <summary>The PRO edition's MySQL port and root password, read from its data file.</summary>
    public class MAMPPROProcessData
    {
        public int port { get; set; }
        public string mysqlpass { get; set; }
    }

    public static class Conversions
    {
        /// <summary>
        /// Reads the PRO edition's data file text as "password|port". That file's encoding belongs
        /// to the other edition and is not reproduced here: the text is handed on as it is.
        /// </summary>
        public static string basicconverttodecMySQL(string text)
        {
            return text;
        }
    }
}
