// Stand-in for Hxzt.Ukey: the UKey tax software's settings.
namespace Hxzt
{
    public class Ukey : SoftConfig
    {
        private Ukey(string folder) : base(folder)
        {
        }

        public static Ukey CreateInstance(string folder)
        {
            return new Ukey(folder);
        }
    }
}
