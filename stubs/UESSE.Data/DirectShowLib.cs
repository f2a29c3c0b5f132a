// Stand-in for DirectShowLib's video input device: the stand-in camera of Camera_NET.
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(string sName, IMoniker moniker)
        {
            Name = sName;
            Mon = moniker;
        }

        public string Name { get; private set; }

        public IMoniker Mon { get; private set; }
    }
}
