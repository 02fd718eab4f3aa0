// Stand-in for Hxzt.Ukey: the UKey tax software's settings.
namespace Hxzt
{
    public class Ukey
    {
        private readonly SoftConfig config;

        private Ukey(string folder)
        {
            config = new SoftConfig(folder);
        }

        public static Ukey CreateInstance(string folder)
        {
            return new Ukey(folder);
        }

        public string Directory { get { return config.Directory; } }
    }
}
