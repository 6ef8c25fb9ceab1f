using HalconDotNet;
using MyProcesses.Alogrithms;

namespace MyControls
{
    /// <summary>
    /// Shows an image in a HALCON window.
    /// </summary>
    public class UserHSmartWindowControl : UserControl
    {
        private readonly HWindowControl hWindowControl = new HWindowControl();

        public UserHSmartWindowControl()
        {
            hWindowControl.Dock = DockStyle.Fill;
            Controls.Add(hWindowControl);
        }

        /// <summary>
        /// With fit the whole image fills the window; otherwise it is drawn in the current part.
        /// </summary>
        public void ShowHoImage(HObject image, bool fit)
        {
            if (image == null || !image.IsInitialized()) return;
            if (fit) TAlgorithm.DispImage(image, hWindowControl.HalconWindow);
            else HOperatorSet.DispObj(image, hWindowControl.HalconWindow);
        }

        public void ClearObj()
        {
            HOperatorSet.ClearWindow(hWindowControl.HalconWindow);
            hWindowControl.Invalidate();
        }
    }
}
