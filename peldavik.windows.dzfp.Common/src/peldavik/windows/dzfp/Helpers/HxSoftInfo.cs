namespace peldavik.windows.dzfp.Helpers
{
    public class HxSoftInfo
    {
        public string HxSoftFolder { get; set; }

        public HxVersion Version { get; set; }
    }
}
