// Stand-in for the phone's screen (Device.Info): a 411 x 731 portrait screen at 2.625 pixels a unit.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaDor.Host
{
    public class HostDeviceInfo : DeviceInfo
    {
        public static readonly Size ScreenSize = new Size(411, 731);

        public HostDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size ScaledScreenSize => ScreenSize;

        public override double ScalingFactor => 2.625;

        public override Size PixelScreenSize =>
            new Size(ScreenSize.Width * ScalingFactor, ScreenSize.Height * ScalingFactor);
    }
}
