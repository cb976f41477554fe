/*
 * Holds a single cancel flag that any holder can read or set.
 */
namespace MicroVideo.EncoderControl
{
    public class UserFileSyncState
    {
        public bool IsCancel { get; set; }
    }
}
