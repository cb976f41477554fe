// Stand-in for DirectShowLib (not available): device categories and an empty device list, since
// no DirectShow devices can be enumerated here.
using System;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11D0-BD43-00A0C911CE86");
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }

        /// <summary>The devices of a category: none.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }
    }
}
