/*
 * Extension methods for ILightControl: SetLight shows the traffic-light image that matches a
 * DFSetup.Light and stores that value on the control, and Add appends component names to its
 * label.
 */
using WeldaDor.SetupKernel;
using System.Windows.Forms;

namespace WeldaDor.Lizenz.Installer
{
    public static class DFControlUtils
    {
        public static void SetLight(this ILightControl control, DFSetup.Light light)
        {
            switch (light)
            {
                case DFSetup.Light.Red:
                    control.PictureBox.Image = Properties.Resources.Ampel_Rot;
                    break;
                case DFSetup.Light.Yellow:
                    control.PictureBox.Image = Properties.Resources.Ampel_Gelb;
                    break;
                case DFSetup.Light.Green:
                    control.PictureBox.Image = Properties.Resources.Ampel_Gruen;
                    break;
                // Any other enum value shows the red image, but Light still receives the value
                // passed in.
                default:
                    control.PictureBox.Image = Properties.Resources.Ampel_Rot;
                    break;
            }
            control.Light = light;
        }

        public static void Add(this ILightControl control, string component)
        {
            Label l = control.LabelComponent;
            // Each call ends with a newline, so every component sits on its own line and the text
            // ends with a line break.
            l.Text = l.Text + component + System.Environment.NewLine;
        }
    }
}
