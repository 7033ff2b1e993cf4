namespace Setup
{
    /// <summary>
    /// The names under which the installer writes the product key, HKLM\Software\CompanyName\LabelName.
    /// </summary>
    public static class LabelSetup
    {
        public static string CompanyName = "SetupCompany";
        public static string LabelName = "SetupLabel";
    }
}
