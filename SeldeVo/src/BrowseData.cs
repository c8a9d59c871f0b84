/*
 * Holds browse state: mode, password and two flags, both of which start false.
 */
namespace SeldeVo
{
    public class BrowseData
    {
        public bool Browsing { get; set; }
        public WDevice.BrowsingMode Mode { get; set; }
        public bool Browsed { get; set; }
        public string Password { get; set; }

        public BrowseData()
        {
            Browsing = false;
            Browsed = false;
        }
    }
}
