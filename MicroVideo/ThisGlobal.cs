/*
 * Holds application-wide statics: the WCF client, the signed-in user's profile, an auto-run flag,
 * and the main and balloon windows.
 */
using System.Security.Permissions;
using ZalneNix.ServiceReferenceMv;
using ZalneNix;

namespace MicroVideo
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ThisGlobal
    {
        public static MyWcfClient WcfClient { get; set; }
        public static bool IsAutoRun { get; set; }
        public static UserProfile UserProFile { get; set; }
        public static BalloonView BalloonView { get; set; }
        public static MainWindow MainWindow { get; set; }
    }


}
