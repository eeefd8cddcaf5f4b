namespace Melbelor.ZAF.Text
{
    public static class NZCTxtStrings
    {
        // Extension of the measurement data file
        public const string DataFileExtension = ".dat";
    }
}
